/*
 * Contract for verifying a reCAPTCHA token against the host's configured secret key.
 */
using Jalvavik.Api.Core.Response;

namespace Jalvavik.Api.Auth.ReCaptcha;

public interface IGoogleReCaptchaService
{
    Task<IApiResponseMessage> VerifyForAsync(string reCaptchaToken, string host, string? action = null);
}
