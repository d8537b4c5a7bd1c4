// Replacement of the outside TM client library: telemetry tags, filled in place by the data API.
using System.Globalization;

namespace Belbeno.Oik.Tm.Interfaces;

/// <summary>Common part of statuses, analogs and accums.</summary>
public abstract class TmTag
{
    protected TmTag(TmAddr tmAddr)
    {
        TmAddr = tmAddr;
    }

    public TmAddr TmAddr { get; }
    public string Name { get; internal set; } = string.Empty;
    public int ClassId { get; internal set; }
    public TmFlags Flags { get; internal set; }
    public DateTime? ChangeTime { get; internal set; }
}

public class TmStatus : TmTag
{
    public TmStatus(TmAddr tmAddr) : base(tmAddr)
    {
    }

    public int Status { get; internal set; }

    public string? CaptionOn { get; internal set; }
    public string? CaptionOff { get; internal set; }
    public string? CaptionBreak { get; internal set; }
    public string? CaptionMalfunction { get; internal set; }
    public string? CaptionCommandOn { get; internal set; }
    public string? CaptionCommandOff { get; internal set; }

    public string? Flag1Name { get; internal set; }
    public string? Flag2Name { get; internal set; }
    public string? Flag3Name { get; internal set; }
    public string? Flag4Name { get; internal set; }

    public string? CaptionFlag1On { get; internal set; }
    public string? CaptionFlag2On { get; internal set; }
    public string? CaptionFlag3On { get; internal set; }
    public string? CaptionFlag4On { get; internal set; }
    public string? CaptionFlag1Off { get; internal set; }
    public string? CaptionFlag2Off { get; internal set; }
    public string? CaptionFlag3Off { get; internal set; }
    public string? CaptionFlag4Off { get; internal set; }
}

public class TmAnalog : TmTag
{
    public TmAnalog(TmAddr tmAddr) : base(tmAddr)
    {
    }

    public float Value { get; internal set; }
    public string Unit { get; internal set; } = string.Empty;

    /// <summary>The given value as this analog would show it, with its unit, e.g. "10.5 кВ".</summary>
    public string FakeValueWithUnitString(float value)
    {
        var text = value.ToString("0.###", CultureInfo.InvariantCulture);
        return string.IsNullOrEmpty(Unit) ? text : $"{text} {Unit}";
    }
}

public class TmAccum : TmTag
{
    public TmAccum(TmAddr tmAddr) : base(tmAddr)
    {
    }

    public float Value { get; internal set; }
    public string Unit { get; internal set; } = string.Empty;
}
