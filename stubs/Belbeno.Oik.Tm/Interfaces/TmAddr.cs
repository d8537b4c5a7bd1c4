// Replacement of the outside TM client library: telemetry addresses ("ch:rtu:point") and tag types.
using System.Globalization;

namespace Belbeno.Oik.Tm.Interfaces;

/// <summary>Tag type; the numbers equal the project's TmTagType.</summary>
public enum TmType
{
    Status = 1,
    Analog = 2,
    Accum = 3,
}

/// <summary>
/// Address of a telemetry tag: channel 0..254, RTU 1..255, point 1..65535, written "ch:rtu:point".
/// </summary>
public readonly struct TmAddr : IEquatable<TmAddr>
{
    private readonly int _ch;
    private readonly int _rtu;
    private readonly int _point;

    public TmType Type { get; }

    private TmAddr(TmType type, int ch, int rtu, int point)
    {
        Type = type;
        _ch = ch;
        _rtu = rtu;
        _point = point;
    }

    /// <summary>Decodes a packed address as made by <see cref="ToTma"/>.</summary>
    public TmAddr(TmType type, uint tma)
        : this(type, (int)(tma >> 24), (int)((tma >> 16) & 0xFF), (int)(tma & 0xFFFF))
    {
    }

    public static bool TryParse(string? text, out TmAddr addr, TmType type)
    {
        addr = default;
        if (string.IsNullOrWhiteSpace(text) || type is not (TmType.Status or TmType.Analog or TmType.Accum))
            return false;

        var parts = text.Trim().Split(':');
        if (parts.Length != 3 ||
            !TryParsePart(parts[0], 0, 254, out var ch) ||
            !TryParsePart(parts[1], 1, 255, out var rtu) ||
            !TryParsePart(parts[2], 1, 65535, out var point))
            return false;

        addr = new TmAddr(type, ch, rtu, point);
        return true;
    }

    private static bool TryParsePart(string text, int min, int max, out int value) =>
        int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out value) && value >= min && value <= max;

    /// <summary>(ch &lt;&lt; 24) | (rtu &lt;&lt; 16) | point; negative for channels from 128 on.</summary>
    public int ToTma() => unchecked((_ch << 24) | (_rtu << 16) | _point);

    public long ToFullTma() => ((long)Type << 32) | (uint)ToTma();

    public (int, int, int) GetTuple() => (_ch, _rtu, _point);

    public override string ToString() => $"{_ch}:{_rtu}:{_point}";

    public bool Equals(TmAddr other) => Type == other.Type && ToTma() == other.ToTma();

    public override bool Equals(object? obj) => obj is TmAddr other && Equals(other);

    public override int GetHashCode() => HashCode.Combine(Type, ToTma());
}
