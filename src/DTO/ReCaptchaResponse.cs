/*
 * Models the JSON reply of the reCAPTCHA siteverify endpoint, with one validity check per version.
 * The service picks the subtype by the version stored with the host's secret key, then calls
 * IsCaptchaValid.
 */
using System.Text.Json.Serialization;
namespace Jalvavik.Api.Auth.ReCaptcha.DTO;

internal abstract class GoogleReCapatchaResponse
{
    public abstract bool IsCaptchaValid(string? action = null);
}

internal class GoogleV2ReCapatchaResponse : GoogleReCapatchaResponse
{
    [JsonPropertyName("success")]
    public bool IsSuccess { get; set; }

    [JsonPropertyName("challenge_ts")]
    public string? ChallengeTimeStamp { get; set; }

    [JsonPropertyName("hostname")]
    public string? HostName { get; set; }

    [JsonPropertyName("error-codes")]
    public string[]? ErrorCodes { get; set; }

    public override bool IsCaptchaValid(string? action = null)
    {
        // V2 ignores the action argument, so only the success flag counts.
        return IsSuccess;
    }
}

/// <summary>
/// V3 inherits every V2 field and adds the action.
/// </summary>
internal class GoogleV3ReCapatchaResponse : GoogleV2ReCapatchaResponse
{
    [JsonPropertyName("action")]
    public string? Action { get; set; }

    /// <summary>
    /// V3 replies carry the action the token was made for; it must equal the expected one.
    /// </summary>
    public override bool IsCaptchaValid(string? action = null)
    {
        return IsSuccess && Action == action;
    }
}
