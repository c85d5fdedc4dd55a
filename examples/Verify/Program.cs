// The caller's part: register the service against a siteverify URL, verify one token, print the answer.
using Microsoft.Extensions.DependencyInjection;

using Jalvavik.Api.Auth.ReCaptcha;
using Jalvavik.Api.Auth.ReCaptcha.Dependency;

if (args.Length < 4)
{
    Console.Error.WriteLine("Usage: Verify <siteverify url> <v2|v3> <host> <token> [action]");
    return 1;
}

var provider = new ServiceCollection().AddGoogleReCaptch(o =>
{
    o.SiteVerifyUrl = args[0];
    if (args[1] == "v3") o.AddDevSecretKeysV3(); else o.AddDevSecretKeysV2();
}).BuildServiceProvider();

var service = provider.GetRequiredService<IGoogleReCaptchaService>();
var result = await service.VerifyForAsync(args[3], args[2], args.Length > 4 ? args[4] : null);
Console.WriteLine($"{result.ErrorCode}: {result.Message}");
return 0;
