/*
 * Outcome kinds a response reports; NoError marks success.
 */
namespace Jalvavik.Api.Core.Enums;

public enum ResponseErrorCode
{
    NoError,

    InvalidFormatError,

    ApplicationError,

    NetworkError
}
