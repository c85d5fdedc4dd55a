/*
 * Checks a reCAPTCHA token by posting it, with the host's secret key, to the configured siteverify
 * URL and mapping the outcome to an IApiResponseMessage. The steps run in order: token check, key
 * lookup by host, HTTP post, version-specific parsing of the JSON reply, then the validity test.
 * Each failure returns early with its own error code.
 */
using System.Text.Json;

using Microsoft.Extensions.Options;

using Jalvavik.Api.Auth.ReCaptcha.DTO;
using Jalvavik.Api.Core.Enums;
using Jalvavik.Api.Core.Response;
using Jalvavik.Api.Core.Response.Factory;
using Jalvavik.Core.Extensions;

namespace Jalvavik.Api.Auth.ReCaptcha;

internal sealed class GoogleReCaptchaService : IGoogleReCaptchaService
{
    private readonly GoogleReCaptchaOptions _option;

    public GoogleReCaptchaService(IOptions<GoogleReCaptchaOptions> option)
    {
        _option = option.Value;
    }

    public async Task<IApiResponseMessage> VerifyForAsync(string reCaptchaToken, string host, string? action = null)
    {

        if (!reCaptchaToken.IsValidStr())
            return ApiResponseFactory.Create(ResponseErrorCode.InvalidFormatError, "Invalid reCaptchaToken token");

        var secretKey = _option.GetSecreteKey(host);

        if (!secretKey.Item1.IsValidStr())
            return ApiResponseFactory.Create(ResponseErrorCode.InvalidFormatError, $"Invalid host: {host} for ReCapatcha evaluation");

        using var httpClient = new HttpClient();
        // "secret" and "response" are the form field names the siteverify endpoint reads.
        var formData = new FormUrlEncodedContent(
            new Dictionary<string, string> {
                    { "secret", secretKey.Item1 },
                    { "response", reCaptchaToken }
            });
        var response = await httpClient.PostAsync(_option.SiteVerifyUrl, formData);

        // A non-2xx status yields NetworkError, while a 2xx reply that rejects the token yields
        // ApplicationError.
        if (response.IsSuccessStatusCode)
        {
            var jsonResponse = await response.Content.ReadAsStringAsync();

            var options = new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase
            };

            // The version stored with the key, not anything in the reply, chooses the type.
            GoogleReCapatchaResponse? captchaResponse = secretKey.Item2 switch
            {
                ReCaptchaVersion.V3 => JsonSerializer.Deserialize<GoogleV3ReCapatchaResponse>(jsonResponse, options),
                _ => JsonSerializer.Deserialize<GoogleV2ReCapatchaResponse>(jsonResponse, options),
            };

            // A null result from Deserialize counts as failure through the ?? false.
            return (captchaResponse?.IsCaptchaValid(action) ?? false) ? ApiResponseFactory.Create(ResponseErrorCode.NoError, "Success") : ApiResponseFactory.Create(ResponseErrorCode.ApplicationError, "Failed");
        }

        return ApiResponseFactory.Create(ResponseErrorCode.NetworkError, "Error connecting to google reCapatcha service");
    }
}
