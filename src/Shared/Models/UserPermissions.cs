namespace Belbeno.Oik.Web.Shared.Models;

[Flags]
public enum UserPermissions : ulong
{
    None = 0,

    // Granted at sign-in from the TM server's access flags and user rights.
    AdminMode = 1UL << 0,
    AdminPrivilege = 1UL << 1,
    ProgressViewer = 1UL << 2,
    WriteAccess = 1UL << 3,
    AnalogEdit = 1UL << 4,
    TcAccess = 1UL << 5,
    OikManual = 1UL << 6,
    OikHelp = 1UL << 7,
    AllowReports = 1UL << 8,
    AllowScripts = 1UL << 9,
    AllowOikData = 1UL << 10,

    // Own bits, granted only through God.
    Alarm = 1UL << 11,
    Controller = 1UL << 12,
    ProtectionAutomation = 1UL << 13,
    ViewDocuments = 1UL << 14,
    ViewRestricted = 1UL << 15,
    ViewDepartment = 1UL << 16,

    God = AdminMode | AdminPrivilege | ProgressViewer | WriteAccess | AnalogEdit | TcAccess | OikManual | OikHelp
          | AllowReports | AllowScripts | AllowOikData
          | Alarm | Controller | ProtectionAutomation | ViewDocuments | ViewRestricted | ViewDepartment,

    // Names checked by UserInfo.Can's case labels.
    Command = WriteAccess,
    Replacement = AnalogEdit,
    Telecontrol = TcAccess,

    // Names checked by endpoints: aliases of the case-label name whose rule fits.
    TmAckCmd = Command,
    TmCommandsExtended = Command,
    TmCommandsInternal = Command,
    ShortTtk = Replacement,
    CanSetStatusManually = Replacement,
    ManageAlerts = Alarm,
    Teleregulation = Controller,
    CanResetProtection = ProtectionAutomation,
    CanOverrideTelecontrol = Telecontrol,
    TeleregulateWithoutConditions = Telecontrol,
    TmTelecontrolPasswordInput = Telecontrol,
    CanReadAllDocuments = ViewRestricted,
    CanReadCollectiveDocuments = ViewDocuments,
    CanReadGroupDocuments = ViewDepartment,
}
