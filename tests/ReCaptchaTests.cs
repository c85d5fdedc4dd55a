/*
 * Tests for the reCAPTCHA service, run against the siteverify server started once on a loopback
 * port. Each test builds its own provider and takes fresh tokens from the /token endpoint. The
 * assertions expect host lookup to resolve the secret key and version. They also map verifier
 * outcomes to ResponseErrorCode: a good token gives NoError, a reused token or wrong action gives
 * ApplicationError, an error status gives NetworkError, and a blank token or unknown host gives
 * InvalidFormatError.
 */
using System.Net;
using System.Net.Sockets;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

using Jalvavik.Api.Auth.ReCaptcha.Dependency;
using Jalvavik.Api.Core.Enums;
using SiteVerify;

namespace Jalvavik.Api.Auth.ReCaptcha.Tests;

public class ReCaptchaTests
{
    // The siteverify stand-in, started once on a free loopback port.
    private static readonly string _prefix = StartStandIn();

    /// <summary>
    /// Port 0 makes the OS pick a free port. The probe is stopped before HttpListener binds that
    /// port, so both don't hold it at once.
    /// </summary>
    private static string StartStandIn()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var prefix = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        new SiteVerifyServer(prefix).Start();
        return prefix;
    }

    /// <summary>
    /// No hostname is sent, so the server records localhost. That matches the host the tests verify
    /// for.
    /// </summary>
    private static async Task<string> Token(string secret, string? action = null)
    {
        using var client = new HttpClient();
        var form = new Dictionary<string, string> { ["secret"] = secret };
        if (action != null) form["action"] = action;
        var reply = await client.PostAsync(_prefix + "token", new FormUrlEncodedContent(form));
        return await reply.Content.ReadAsStringAsync();
    }

    /// <summary>
    /// Passing path "missing" points the service at a URL this server answers with 404.
    /// </summary>
    private static IGoogleReCaptchaService Service(bool v3, string path = "recaptcha/api/siteverify")
    {
        return Provider(o =>
        {
            o.SiteVerifyUrl = _prefix + path;
            if (v3) o.AddDevSecretKeysV3(); else o.AddDevSecretKeysV2();
        }).GetRequiredService<IGoogleReCaptchaService>();
    }

    private static ServiceProvider Provider(Action<GoogleReCaptchaOptions> options)
    {
        return new ServiceCollection().AddGoogleReCaptch(options).BuildServiceProvider();
    }

    /// <summary>
    /// "b.devsite.example" has no exact entry, so it falls to the wildcard. "xdevsite.example"
    /// lacks the dot before "devsite", so it matches neither entry. A key added without a version
    /// is expected to be V2, and adding the same pattern twice must throw.
    /// </summary>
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
        // A null configuration delegate is expected to raise InvalidOperationException, not
        // ArgumentNullException.
        Assert.Throws<InvalidOperationException>(() => new ServiceCollection().AddGoogleReCaptch(null!));
    }

    [Theory]
    [InlineData(" ", "localhost")]
    [InlineData("token", "unknown.example")]
    public async Task BlankTokenOrUnknownHostIsInvalidFormat(string token, string host)
    {
        var result = await Service(v3: false).VerifyForAsync(token, host);

        Assert.Equal(ResponseErrorCode.InvalidFormatError, result.ErrorCode);
    }

    [Fact]
    public async Task V2TokenPassesOnceThenFailsOnReuse()
    {
        var service = Service(v3: false);
        // The server compares this secret with the one the service sends. Success therefore proves
        // the service chose this V2 key for localhost.
        var token = await Token("YOUR_LOCALHOST_V2_SECRET_KEY");

        var first = await service.VerifyForAsync(token, "localhost");
        Assert.Equal((ResponseErrorCode.NoError, "Success"), (first.ErrorCode, first.Message));
        // The server removed the token on the first check, so the second one gets
        // timeout-or-duplicate, which is expected to surface as ApplicationError.
        Assert.Equal(ResponseErrorCode.ApplicationError, (await service.VerifyForAsync(token, "localhost")).ErrorCode);
    }

    [Fact]
    public async Task V3TokenMustMatchExpectedAction()
    {
        var service = Service(v3: true);

        // Each call takes its own token because tokens are single-use. Both tokens carry action
        // "login", so only the second, which expects "signup", must fail.
        var right = await service.VerifyForAsync(await Token("YOUR_LOCALHOST_V3_SECRET_KEY", "login"), "localhost", "login");
        var wrong = await service.VerifyForAsync(await Token("YOUR_LOCALHOST_V3_SECRET_KEY", "login"), "localhost", "signup");
        Assert.Equal(ResponseErrorCode.NoError, right.ErrorCode);
        Assert.Equal(ResponseErrorCode.ApplicationError, wrong.ErrorCode);
    }

    [Fact]
    public async Task VerifierErrorStatusIsNetworkError()
    {
        var result = await Service(v3: false, "missing").VerifyForAsync("token", "localhost");

        Assert.Equal(ResponseErrorCode.NetworkError, result.ErrorCode);
    }
}
