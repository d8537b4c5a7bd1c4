// Replacement of the outside TM client library: lookup, event-archive and retro filters (they only store what is added).
namespace Belbeno.Oik.Tm.Interfaces;

/// <summary>What status and analog lookups share.</summary>
public abstract class TmTagFilter
{
    private protected TmTagFilter()
    {
    }

    public TmFlags Flags { get; set; }

    internal List<int> ClassIds { get; } = [];
    internal TmTagFilterTimeOption? ChangeTimeOption { get; private set; }
    internal int? ChangeTimeMinutes { get; private set; }
    internal TmTagFilterTimeOption? UpdateTimeOption { get; private set; }
    internal int? UpdateTimeMinutes { get; private set; }

    public void AddClassIdList(IEnumerable<int> classIds) => ClassIds.AddRange(classIds);

    public void AddChangeTime(TmTagFilterTimeOption? option, int? minutes)
    {
        ChangeTimeOption = option;
        ChangeTimeMinutes = minutes;
    }

    public void AddUpdateTime(TmTagFilterTimeOption? option, int? minutes)
    {
        UpdateTimeOption = option;
        UpdateTimeMinutes = minutes;
    }
}

public sealed class TmStatusFilter : TmTagFilter
{
    private TmStatusFilter()
    {
    }

    internal int? S2Status { get; private set; }

    public static TmStatusFilter Create() => new();

    public void AddS2Status(int? status) => S2Status = status;
}

public sealed class TmAnalogFilter : TmTagFilter
{
    private TmAnalogFilter()
    {
    }

    public static TmAnalogFilter Create() => new();
}

/// <summary>Event and user-action archive query.</summary>
public class TmEventFilter
{
    public TmEventFilter(DateTime? startTime, DateTime? endTime, TmEventTypes types, TmEventImportances importances)
    {
        StartTime = startTime;
        EndTime = endTime;
        Types = types;
        Importances = importances;
    }

    public DateTime? StartTime { get; }
    public DateTime? EndTime { get; }
    public TmEventTypes Types { get; }
    public TmEventImportances Importances { get; }
    public List<TmAddr> TmAddrList { get; } = [];
    public List<int> TmStatusClassIdList { get; set; } = [];
    public List<TmUserActionCategory> Categories { get; } = [];
    public TmEventSource Source { get; set; }
    public bool? ExcludeFromReserve { get; set; }
    public bool? HasNoteComment { get; set; }
    public bool? HasNoteTime { get; set; }
    public List<Guid> NoteTagIds { get; } = [];
    /// <summary>RTU id → channel ids, or null for the RTU on every channel (as the archive endpoint fills it).</summary>
    public Dictionary<int, HashSet<int>?> ChannelAndRtuCollection { get; set; } = [];
}

/// <summary>Time range and step in seconds of an impulse archive query; a step of 0 (or null) makes every stored time a step of its own.</summary>
public class TmAnalogRetroFilter
{
    public TmAnalogRetroFilter(DateTime startTime, DateTime endTime, int? step)
    {
        StartTime = startTime;
        EndTime = endTime;
        Step = step;
    }

    public DateTime StartTime { get; }
    public DateTime EndTime { get; }
    public int? Step { get; }
}
