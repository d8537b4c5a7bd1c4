/*
 * Assembly-level attribute that parses a build timestamp in exact dd.MM.yyyy HH:mm form with
 * invariant culture; any other format throws FormatException.
 */
using System.Globalization;

namespace Belbeno.Oik.Web.Models;

[AttributeUsage(AttributeTargets.Assembly)]
// ReSharper disable once UnusedType.Global
internal class AppBuildDateTimeAttribute(string value) : Attribute
{
    public DateTime DateTime { get; } = DateTime.ParseExact(value, "dd.MM.yyyy HH:mm",
        CultureInfo.InvariantCulture, DateTimeStyles.None);
}
