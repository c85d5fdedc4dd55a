namespace Jalvavik.Core.Extensions;

public static class StringExtensions
{
    /// <summary>
    /// True for a string that is neither null nor blank.
    /// </summary>
    public static bool IsValidStr(this string? value)
    {
        return !string.IsNullOrWhiteSpace(value);
    }
}
