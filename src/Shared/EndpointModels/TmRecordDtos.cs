/*
 * Defines the records of named tag sets that both named-set fetch endpoints return: an address, an
 * integer status or float value, flags and an optional change time.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels;

// Values of a named tag set, as the TM server reports them.

public class TmStatusRecordDto
{
    public string TmAddr { get; set; } = string.Empty;

    public int Status { get; set; }

    public int Flags { get; set; }

    /// <summary>
    /// Nullable in all three records, so a record may lack a change time.
    /// </summary>
    public DateTime? ChangeTime { get; set; }
}

public class TmAnalogRecordDto
{
    public string TmAddr { get; set; } = string.Empty;

    public float Value { get; set; }

    public int Flags { get; set; }

    public DateTime? ChangeTime { get; set; }
}

public class TmAccumRecordDto
{
    public string TmAddr { get; set; } = string.Empty;

    public float Value { get; set; }

    public int Flags { get; set; }

    public DateTime? ChangeTime { get; set; }
}
