/*
 * Defines the tag records for statuses, analogs and accums that TmTagList returns and that the
 * TmTree records inherit. Statuses carry an integer Status and a ClassId, while analogs and accums
 * carry a float Value and a Unit.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Tm;

// Current state of TM tags; TmAddr is "ch:rtu:point".

public class TmStatusDto
{
    public string TmAddr { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public int Status { get; set; }

    public int Flags { get; set; }

    public int ClassId { get; set; }

    /// <summary>
    /// Nullable in all three records, so a tag may come without a change time.
    /// </summary>
    public DateTime? ChangeTime { get; set; }
}

public class TmAnalogDto
{
    public string TmAddr { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public float Value { get; set; }

    public string Unit { get; set; } = string.Empty;

    public int Flags { get; set; }

    public DateTime? ChangeTime { get; set; }
}

public class TmAccumDto
{
    public string TmAddr { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public float Value { get; set; }

    public string Unit { get; set; } = string.Empty;

    public int Flags { get; set; }

    public DateTime? ChangeTime { get; set; }
}
