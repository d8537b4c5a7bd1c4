// Replacement of the outside TM client library: small extension helpers.
using System.Diagnostics.CodeAnalysis;

namespace Belbeno.Oik.Tm.Interfaces;

public static class TmExtensions
{
    public static bool IsNullOrEmpty([NotNullWhen(false)] this string? s) => string.IsNullOrEmpty(s);

    public static bool IsNullOrEmpty<T>([NotNullWhen(false)] this IEnumerable<T>? items) => items == null || !items.Any();
}
