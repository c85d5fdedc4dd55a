using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

using Jalvavik.Api.Auth.ReCaptcha.Dependency;
using Jalvavik.Api.Core.Enums;

namespace Jalvavik.Api.Auth.ReCaptcha.Tests;

public class ReCaptchaTests
{
    private static ServiceProvider Provider(Action<GoogleReCaptchaOptions> options)
    {
        return new ServiceCollection().AddGoogleReCaptch(options).BuildServiceProvider();
    }

    [Fact]
    public void HostLookupPrefersExactThenSubdomainWildcard()
    {
        var options = Provider(o =>
        {
            o.AddSecretKey("*.devsite.example", "WILD", ReCaptchaVersion.V3);
            o.AddSecretKey("a.devsite.example", "EXACT");
        }).GetRequiredService<IOptions<GoogleReCaptchaOptions>>().Value;

        Assert.Equal(("EXACT", ReCaptchaVersion.V2), options.GetSecreteKey("a.devsite.example"));
        Assert.Equal(("WILD", ReCaptchaVersion.V3), options.GetSecreteKey("b.devsite.example"));
        Assert.Equal(string.Empty, options.GetSecreteKey("xdevsite.example").Item1);
        Assert.Equal(string.Empty, options.GetSecreteKey("unknown.example").Item1);
        Assert.Throws<ArgumentException>(() => options.AddSecretKey("*.devsite.example", "AGAIN"));
    }

    [Fact]
    public void RegistrationRejectsNullOptions()
    {
        Assert.Throws<InvalidOperationException>(() => new ServiceCollection().AddGoogleReCaptch(null!));
    }

    [Theory]
    [InlineData(" ", "localhost")]
    [InlineData("token", "unknown.example")]
    public async Task BlankTokenOrUnknownHostIsInvalidFormat(string token, string host)
    {
        var service = Provider(o => o.AddDevSecretKeysV2()).GetRequiredService<IGoogleReCaptchaService>();

        Assert.Equal(ResponseErrorCode.InvalidFormatError, (await service.VerifyForAsync(token, host)).ErrorCode);
    }
}
