// Replacement of the outside TM client library: enum display texts.
using System.ComponentModel;
using System.Reflection;

namespace Belbeno.Oik.Tm.Utils;

public static class EnumExtensions
{
    /// <summary>The member's [Description], else its name.</summary>
    public static string GetDescription(this Enum value)
    {
        var name = value.ToString();
        var field = value.GetType().GetField(name);
        return field?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? name;
    }
}
