// Replacement of the outside TM client library: impulse archive items of an analog.
namespace Belbeno.Oik.Tm.Interfaces;

public interface ITmAnalogRetro
{
    DateTime Time { get; }
    float Value { get; }
    TmFlags Flags { get; }
}

/// <summary>A stored or sliced value.</summary>
public class TmAnalogImpulseArchiveInstant : ITmAnalogRetro
{
    public DateTime Time { get; internal set; }
    public float Value { get; internal set; }
    public TmFlags Flags { get; internal set; }
}

/// <summary>Average, minimum and maximum over one step.</summary>
public class TmAnalogImpulseArchiveAverage : ITmAnalogRetro
{
    public DateTime Time { get; internal set; }
    public float Value { get; internal set; }
    public float MinValue { get; internal set; }
    public float MaxValue { get; internal set; }
    public TmFlags Flags { get; internal set; }
}
