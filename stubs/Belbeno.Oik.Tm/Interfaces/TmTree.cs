// Replacement of the outside TM client library: channels, RTUs, tag classes, named-set records and blocked tags.
namespace Belbeno.Oik.Tm.Interfaces;

public class TmChannel
{
    public int ChannelId { get; internal set; }
    public string Name { get; internal set; } = string.Empty;
}

public class TmRtu
{
    public int ChannelId { get; internal set; }
    public int RtuId { get; internal set; }
    public string Name { get; internal set; } = string.Empty;
}

/// <summary>A status class: its name and the captions of its states, commands and flags.</summary>
public class TmStatusClass
{
    public int Id { get; internal set; }
    public string Name { get; internal set; } = string.Empty;
    public string? CaptionOff { get; internal set; }
    public string? CaptionOn { get; internal set; }
    public string? CaptionBreak { get; internal set; }
    public string? CaptionMalfunction { get; internal set; }
    public string? CaptionCommandOff { get; internal set; }
    public string? CaptionCommandOn { get; internal set; }
    public string? Flag1Name { get; internal set; }
    public string? Flag2Name { get; internal set; }
    public string? Flag3Name { get; internal set; }
    public string? Flag4Name { get; internal set; }
    public string? CaptionFlag1Off { get; internal set; }
    public string? CaptionFlag2Off { get; internal set; }
    public string? CaptionFlag3Off { get; internal set; }
    public string? CaptionFlag4Off { get; internal set; }
    public string? CaptionFlag1On { get; internal set; }
    public string? CaptionFlag2On { get; internal set; }
    public string? CaptionFlag3On { get; internal set; }
    public string? CaptionFlag4On { get; internal set; }
}

public class TmAnalogClass
{
    public int Id { get; internal set; }
    public string Name { get; internal set; } = string.Empty;
}

public class TmTagWithBlockedEvents
{
    public TmAddr TmAddr { get; internal set; }
    public DateTime? EventBlockTime { get; internal set; }
    public string Name { get; internal set; } = string.Empty;
}

/// <summary>A status value of a named tag set.</summary>
public class TmStatusRecord
{
    public TmAddr TmAddr { get; internal set; }
    public int Status { get; internal set; }
    public TmFlags Flags { get; internal set; }
    public DateTime? ChangeTime { get; internal set; }
}

/// <summary>An analog value of a named tag set.</summary>
public class TmAnalogRecord
{
    public TmAddr TmAddr { get; internal set; }
    public float Value { get; internal set; }
    public TmFlags Flags { get; internal set; }
    public DateTime? ChangeTime { get; internal set; }
}

/// <summary>An accum value of a named tag set.</summary>
public class TmAccumRecord
{
    public TmAddr TmAddr { get; internal set; }
    public float Value { get; internal set; }
    public TmFlags Flags { get; internal set; }
    public DateTime? ChangeTime { get; internal set; }
}
