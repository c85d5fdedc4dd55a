/*
 * Chooses how a siteverify reply is parsed and checked; V2 is the default.
 */
namespace Jalvavik.Api.Auth.ReCaptcha;

public enum ReCaptchaVersion
{
    V2,

    V3
}
