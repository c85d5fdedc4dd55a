/*
 * Read-only result contract: an outcome code paired with message text.
 */
using Jalvavik.Api.Core.Enums;

namespace Jalvavik.Api.Core.Response;

public interface IApiResponseMessage
{
    ResponseErrorCode ErrorCode { get; }

    string Message { get; }
}
