namespace Belbeno.Oik.Web.Shared.Models;

/// <summary>Same numbers as the TM library's TmType.</summary>
public enum TmTagType
{
    Status = 1,
    Analog = 2,
    Accum = 3,
}

/// <summary>Same numbers as the TM library's normal-status codes.</summary>
public enum TmCommandNormalStatus
{
    Clear = -1,
    TurnOff = 0,
    TurnOn = 1,
}

/// <summary>The number is the TM library's telecontrol command code.</summary>
public enum TmTelecontrolCommand
{
    TurnOff = 0,
    TurnOn = 1,
}

public enum TmRegulateCommand
{
    StepUp,
    StepDown,
    ToCode,
    ToValue,
}
