// Replacement of the outside TM client library: enums of the data API, filters and users.
namespace Belbeno.Oik.Tm.Interfaces;

/// <summary>Which source a data call should prefer; the stand-in has one source and accepts any value.</summary>
public enum PreferApi
{
    Default = 0,
    Auto = 1,
    InProcessFirst = 2,
    Db = 3,
    OwnOrDataApi = 4,
}

/// <summary>State flags of a tag.</summary>
[Flags]
public enum TmFlags
{
    None = 0,
    Unreliable = 0x01,
    Invalid = 0x02,
    Abnormal = 0x04,
    Unacked = 0x08,
    ManuallyBlocked = 0x10,
    ManuallySet = 0x20,
}

/// <summary>How a lookup filter compares a tag's change or update time with "the given minutes ago".</summary>
public enum TmTagFilterTimeOption
{
    Within = 0,
    NotWithin = 1,
}

/// <summary>Security access flags the TM server grants a connection (names used in tms.json).</summary>
[Flags]
public enum TmSecurityAccessFlags
{
    None = 0,
    WriteAccess = 0x01,
    ManualData = 0x02,
    Command = 0x04,
    AdminMode = 0x08,
    AdminPrivilege = 0x10,
    God = 0x20,
}

/// <summary>Additional user rights (names used in tms.json).</summary>
public enum TmUserPermissions
{
    ProgressViewer,
    WriteAccess,
    AnalogEdit,
    TcAccess,
    OikManual,
    OikHelp,
    AllowReports,
    AllowScripts,
    AllowOikData,
}

/// <summary>Kinds of events; an archive request passes them as a number.</summary>
[Flags]
public enum TmEventTypes
{
    None = 0,
    StatusChange = 0x01,
    Alarm = 0x02,
    Control = 0x04,
    Acknowledge = 0x08,
    Manual = 0x10,
    System = 0x20,
}

/// <summary>Event importances as bits; an archive request passes them as a number.</summary>
[Flags]
public enum TmEventImportances
{
    None = 0,
    Normal = 0x01,
    Notice = 0x02,
    Warning = 0x04,
    Alarm = 0x08,
}

/// <summary>Where archive events come from.</summary>
public enum TmEventSource
{
    All = 0,
    TmServer = 1,
    Users = 2,
}

/// <summary>User-action categories; clients send these names.</summary>
public enum TmUserActionCategory
{
    Login,
    Telecontrol,
    Teleregulation,
    ManualInput,
    Acknowledge,
    Blocking,
    Documents,
    Settings,
    Other,
}

public enum TmAlarmType
{
    Max,
    MinStart,
    MaxStart,
    MinStop,
}

/// <summary>Kinds of scheme bindings (oik_sch_bindings.binding_type); -1 is the callers' "none".</summary>
public enum TobBindingType
{
    TmStatus0 = 0,
    ByTmStatus = 1,
    ByTmAnalog = 2,
    ByTmAccum = 3,
}
