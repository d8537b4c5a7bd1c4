// Replacement of the outside TM client library: event log position, events, user actions, alerts and alarms.
namespace Belbeno.Oik.Tm.Interfaces;

/// <summary>Position in the event log: R and M, written as 16 bytes (R then M, little-endian).</summary>
public class TmEventElix
{
    public TmEventElix()
    {
    }

    public TmEventElix(ulong r, ulong m)
    {
        R = r;
        M = m;
    }

    public ulong R { get; set; }
    public ulong M { get; set; }

    public byte[] ToByteArray()
    {
        var bytes = new byte[16];
        BitConverter.TryWriteBytes(bytes.AsSpan(0, 8), R);
        BitConverter.TryWriteBytes(bytes.AsSpan(8, 8), M);
        if (!BitConverter.IsLittleEndian)
        {
            Array.Reverse(bytes, 0, 8);
            Array.Reverse(bytes, 8, 8);
        }
        return bytes;
    }
}

/// <summary>An event of the TM server's log; Importance is 0..3, matched by the TmEventImportances bit 2^Importance.</summary>
public class TmEvent
{
    public TmEventElix Elix { get; internal set; } = new();
    public DateTime? Time { get; internal set; }
    public TmEventTypes Type { get; internal set; }
    public int Importance { get; internal set; }
    /// <summary>"ch:rtu:point" of the event's tag; empty for none.</summary>
    public string TmAddr { get; internal set; } = string.Empty;
    public string Name { get; internal set; } = string.Empty;
    public string Text { get; internal set; } = string.Empty;
    public string? NoteComment { get; internal set; }
}

public class TmUserAction
{
    public long UserActionId { get; internal set; }
    public DateTime? Time { get; internal set; }
    public TmUserActionCategory Category { get; internal set; }
    public string UserName { get; internal set; } = string.Empty;
    public string TmAddr { get; internal set; } = string.Empty;
    public string Name { get; internal set; } = string.Empty;
    public string Text { get; internal set; } = string.Empty;
    public string? NoteComment { get; internal set; }
}

public class TmAlert
{
    public string Id { get; internal set; } = string.Empty;
    public string TmAddr { get; internal set; } = string.Empty;
    public string Name { get; internal set; } = string.Empty;
    public int Importance { get; internal set; }
    public bool IsActive { get; internal set; }
    public bool IsUnacked { get; internal set; }
    public DateTime? Time { get; internal set; }
}

/// <summary>An alarm threshold of an analog.</summary>
public class TmAlarm
{
    public TmAlarmType Type { get; internal set; }
    public string ThresholdName { get; internal set; } = string.Empty;
    public string Name { get; internal set; } = string.Empty;
    public float Value { get; internal set; }
    public bool IsActive { get; internal set; }
}
