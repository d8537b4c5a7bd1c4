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

    /// <summary>0 off, 1 on.</summary>
    public int Status { get; internal set; }
    public bool HasTelecontrol { get; internal set; }

    /// <summary>The status class with its captions (filled with the properties); null without a class.</summary>
    internal TmStatusClass? Class { get; set; }

    public string? CaptionOn => Class?.CaptionOn;
    public string? CaptionOff => Class?.CaptionOff;
    public string? CaptionBreak => Class?.CaptionBreak;
    public string? CaptionMalfunction => Class?.CaptionMalfunction;
    public string? CaptionCommandOn => Class?.CaptionCommandOn;
    public string? CaptionCommandOff => Class?.CaptionCommandOff;

    public string? Flag1Name => Class?.Flag1Name;
    public string? Flag2Name => Class?.Flag2Name;
    public string? Flag3Name => Class?.Flag3Name;
    public string? Flag4Name => Class?.Flag4Name;

    public string? CaptionFlag1On => Class?.CaptionFlag1On;
    public string? CaptionFlag2On => Class?.CaptionFlag2On;
    public string? CaptionFlag3On => Class?.CaptionFlag3On;
    public string? CaptionFlag4On => Class?.CaptionFlag4On;
    public string? CaptionFlag1Off => Class?.CaptionFlag1Off;
    public string? CaptionFlag2Off => Class?.CaptionFlag2Off;
    public string? CaptionFlag3Off => Class?.CaptionFlag3Off;
    public string? CaptionFlag4Off => Class?.CaptionFlag4Off;
}

public class TmAnalog : TmTag
{
    public TmAnalog(TmAddr tmAddr) : base(tmAddr)
    {
    }

    public float Value { get; internal set; }
    public string Unit { get; internal set; } = string.Empty;
    public bool HasTeleregulation { get; internal set; }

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
