using System.Globalization;

namespace Ralvenor.VoyagerLibrary.Core.Common;

/// <summary>
/// Converts setting strings to values, falling back when a string is missing or can't be read.
/// </summary>
public static class ConvertHelper
{
    /// <summary>
    /// Parses the value as an integer, or returns the fallback when it is missing or can't be parsed.
    /// </summary>
    public static int ToInt32(string? value, int fallback)
    {
        return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result) ? result : fallback;
    }

    /// <summary>
    /// Parses the value as a boolean, or returns the fallback when it is missing or can't be parsed.
    /// </summary>
    public static bool ToBoolean(string? value, bool fallback)
    {
        return bool.TryParse(value, out var result) ? result : fallback;
    }
}
