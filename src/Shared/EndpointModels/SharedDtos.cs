using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.Shared.EndpointModels;

/// <summary>An event of the TM server's event log or a user action (then Elix is null and UserActionId is set).</summary>
public class SharedEventDto
{
    public TmEventElixDto? Elix { get; set; }

    public long? UserActionId { get; set; }

    public DateTime? Time { get; set; }

    public int Importance { get; set; }

    public string TmAddr { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public string Text { get; set; } = string.Empty;

    public string UserName { get; set; } = string.Empty;

    public string? NoteComment { get; set; }
}

/// <summary>A point of an analog's impulse archive; MinValue and MaxValue are set for averages.</summary>
public class SharedRetroDto
{
    public DateTime Time { get; set; }

    public float Value { get; set; }

    public float? MinValue { get; set; }

    public float? MaxValue { get; set; }

    public int Flags { get; set; }
}
