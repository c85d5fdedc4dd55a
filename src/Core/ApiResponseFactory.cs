/*
 * Builds response messages: Create wraps a code and text in a private record, so callers only ever
 * see IApiResponseMessage.
 */
using Jalvavik.Api.Core.Enums;

namespace Jalvavik.Api.Core.Response.Factory;

public static class ApiResponseFactory
{
    public static IApiResponseMessage Create(ResponseErrorCode errorCode, string message)
    {
        return new ApiResponseMessage(errorCode, message);
    }

    private sealed record ApiResponseMessage(ResponseErrorCode ErrorCode, string Message) : IApiResponseMessage;
}
