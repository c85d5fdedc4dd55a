// Stand-in for Google's reCAPTCHA siteverify server, which can't be reached here.
// POST /token plays the browser widget's part: it issues a random one-use token bound to a secret.
// POST /recaptcha/api/siteverify checks such a token and answers in the verifier's JSON shape.
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Web;

namespace SiteVerify;

public class SiteVerifyServer
{
    private readonly HttpListener _listener = new();
    private readonly ConcurrentDictionary<string, (string Secret, string HostName, string? Action)> _tokens = new();

    public SiteVerifyServer(string prefix)
    {
        _listener.Prefixes.Add(prefix);
    }

    public static async Task Main(string[] args)
    {
        var prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
        new SiteVerifyServer(prefix).Start();
        Console.WriteLine($"siteverify stand-in listening on {prefix}");
        await Task.Delay(Timeout.Infinite);
    }

    public void Start()
    {
        _listener.Start();
        _ = Task.Run(async () =>
        {
            while (_listener.IsListening)
            {
                Handle(await _listener.GetContextAsync());
            }
        });
    }

    private void Handle(HttpListenerContext context)
    {
        using var reader = new StreamReader(context.Request.InputStream);
        var form = HttpUtility.ParseQueryString(reader.ReadToEnd());
        var (status, body) = context.Request.Url!.AbsolutePath switch
        {
            "/token" => (200, Issue(form)),
            "/recaptcha/api/siteverify" => (200, Verify(form)),
            _ => (404, "Not found"),
        };

        context.Response.StatusCode = status;
        context.Response.Close(Encoding.UTF8.GetBytes(body), false);
    }

    /// <summary>
    /// Google's server has no such endpoint. Here the hostname and action later reported come from
    /// this form, with localhost as the default hostname.
    /// </summary>
    private string Issue(NameValueCollection form)
    {
        var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
        _tokens[token] = (form["secret"] ?? string.Empty, form["hostname"] ?? "localhost", form["action"]);
        return token;
    }

    private string Verify(NameValueCollection form)
    {
        var secret = form["secret"];
        var response = form["response"];
        // Unlike Google's verifier, this one answers any unknown token with timeout-or-duplicate,
        // and a v3 success carries no score field.
        var reply = new Dictionary<string, object> { ["success"] = false };
        // A token is removed on its first check, so it is good once.
        if (string.IsNullOrEmpty(secret)) reply["error-codes"] = new[] { "missing-input-secret" };
        else if (string.IsNullOrEmpty(response)) reply["error-codes"] = new[] { "missing-input-response" };
        else if (!_tokens.TryRemove(response, out var issued)) reply["error-codes"] = new[] { "timeout-or-duplicate" };
        else if (issued.Secret != secret) reply["error-codes"] = new[] { "invalid-input-secret" };
        else
        {
            reply["success"] = true;
            reply["challenge_ts"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
            reply["hostname"] = issued.HostName;
            if (issued.Action != null) reply["action"] = issued.Action;
        }

        return JsonSerializer.Serialize(reply);
    }
}
