/*
 * Ordinal case-insensitive string comparisons; a null receiving string throws when the instance
 * method is called.
 */
namespace Belbeno.Oik.Web.Util;

public static class StringExtensions
{
    public static bool EqualsIgnoreCase(this string str, string value) => str.Equals(value, StringComparison.OrdinalIgnoreCase);

    public static bool ContainsIgnoreCase(this string str, string value) => str.Contains(value, StringComparison.OrdinalIgnoreCase);
}
