/*
 * Registers the reCAPTCHA options and a transient verification service; the options delegate runs
 * when the service constructor first reads IOptions.Value.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Jalvavik.Api.Auth.ReCaptcha.Dependency;

public static class ApiInjectorExtension
{
    public static IServiceCollection AddGoogleReCaptch(this IServiceCollection services, Action<GoogleReCaptchaOptions> options)
    {
        if (options == null) throw new InvalidOperationException(nameof(options));

        services.Configure<GoogleReCaptchaOptions>(options);
        services.AddTransient<IGoogleReCaptchaService, GoogleReCaptchaService>();

        return services;
    }
}
