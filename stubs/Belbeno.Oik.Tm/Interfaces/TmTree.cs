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

public class TmStatusClass
{
    public int Id { get; internal set; }
    public string Name { get; internal set; } = string.Empty;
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
