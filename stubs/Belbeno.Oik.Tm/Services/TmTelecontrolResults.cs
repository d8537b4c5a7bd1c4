// Replacement of the outside TM client library: telecontrol and teleregulation results and script conditions.
using System.ComponentModel;

namespace Belbeno.Oik.Tm.Services;

public enum TmTelecontrolResult
{
    [Description("Команда выполнена")]
    Success,
    [Description("Требуется пароль телеуправления")]
    PasswordRequired,
    [Description("Пароль телеуправления не введён или неверен")]
    RequiredPasswordIsNotFoundOrIncorrect,
    [Description("Не выполнены условия скрипта управления")]
    ScriptConditionsNotMet,
    [Description("Команда не выполнена")]
    Failure,
}

public enum TmTelecontrolValidationResult
{
    Ok,
    HasNoTelecontrol,
    UserHasNoAccess,
    IsUnreliable,
}

public enum TmTeleregulateValidationResult
{
    Ok,
    HasNoTeleregulation,
    Forbidden,
    Unreliable,
}

/// <summary>One condition of a control script and whether current values meet it.</summary>
public class TmScriptCondition
{
    public bool IsConditionMet { get; internal set; }
    public string Text { get; internal set; } = string.Empty;
}
