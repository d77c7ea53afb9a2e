/*
 * Compares version strings numerically by extracting every run of digits from each string and
 * comparing the two integer sequences position by position, so "v1.2-beta3" is read as 1, 2, 3.
 */
using System.Text.RegularExpressions;

namespace IxvaRa.Core.Models;

public static partial class VersionComparer
{
    public static int Compare(string? left, string? right)
    {
        var leftValue = Parse(left);
        var rightValue = Parse(right);
        var length = Math.Max(leftValue.Length, rightValue.Length);

        for (var index = 0; index < length; index++)
        {
            // A missing part counts as 0, so "1.2" equals "1.2.0", while "1.10" is greater than
            // "1.9" because 10 is greater than 9.
            var leftPart = index < leftValue.Length ? leftValue[index] : 0;
            var rightPart = index < rightValue.Length ? rightValue[index] : 0;
            var difference = leftPart.CompareTo(rightPart);
            if (difference != 0)
            {
                // Returns at the first part that differs; later parts are never examined.
                return difference;
            }
        }

        return 0;
    }

    /// <summary>
    /// Null or whitespace input gives no parts, so it equals "0" and is less than "1"; a digit run
    /// too large for an int becomes 0.
    /// </summary>
    private static int[] Parse(string? value)
        => string.IsNullOrWhiteSpace(value)
            ? Array.Empty<int>()
            : NumberPattern().Matches(value).Select(match => int.TryParse(match.Value, out var number) ? number : 0).ToArray();

    [GeneratedRegex(@"\d+")]
    private static partial Regex NumberPattern();
}
