/*
 * Maps host names to a secret key and reCAPTCHA version. Exact names are looked up first, and
 * entries prefixed with "*." are tried next. The service calls GetSecreteKey with the request host
 * and treats an empty key as an unknown host.
 */
namespace Jalvavik.Api.Auth.ReCaptcha;

public class GoogleReCaptchaOptions
{
    public string SiteVerifyUrl { get; set; } = "https://www.google.com/recaptcha/api/siteverify";

    public void AddSecretKey(string domain, string secreteKey, ReCaptchaVersion version = ReCaptchaVersion.V2)
    {
        // Dictionary.Add throws ArgumentException on a repeated domain, so calling both dev
        // helpers on one options instance fails at "localhost".
        _secretKeys.Add(domain, (secreteKey, version));
    }


    public void AddDevSecretKeysV2()
    {
        AddSecretKey("localhost", "YOUR_LOCALHOST_V2_SECRET_KEY", ReCaptchaVersion.V2);
        AddSecretKey("*.devsite.example", "YOUR_DEVSITE_V2_SECRET_KEY", ReCaptchaVersion.V2);
    }

    public void AddDevSecretKeysV3()
    {
        AddSecretKey("localhost", "YOUR_LOCALHOST_V3_SECRET_KEY", ReCaptchaVersion.V3);
        AddSecretKey("*.devsite.example", "YOUR_DEVSITE_V3_SECRET_KEY", ReCaptchaVersion.V3);
    }

    public (string, ReCaptchaVersion) GetSecreteKey(string host)
    {
        if (_secretKeys.TryGetValue(host, out var secretKey))
        {
            return secretKey;
        }

        foreach (var entry in _secretKeys)
        {
            // Wildcards are tried in dictionary order and the first match is returned.
            // "*.devsite.example" matches "a.devsite.example" but not "xdevsite.example", since
            // the suffix compared keeps its leading dot.
            if (entry.Key.StartsWith("*."))
            {
                var root = entry.Key.Substring(1);
                if (host.EndsWith(root, StringComparison.Ordinal))
                {
                    return entry.Value;
                }
            }
        }

        // With no match the key is empty; the V2 here has no effect, because the caller rejects an
        // empty key before reading the version.
        return (string.Empty, ReCaptchaVersion.V2);
    }

    private IDictionary<string, (string, ReCaptchaVersion)> _secretKeys { get; } =
        new Dictionary<string, (string, ReCaptchaVersion)>();
}
