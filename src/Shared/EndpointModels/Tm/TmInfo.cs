/*
 * Describes the GET endpoint api/tm/info, which takes three comma-separated address lists and
 * returns properties rather than values of statuses, analogs and accums: their names, class ids,
 * units and control abilities.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Tm;

/// <summary>Comma-separated addresses "ch:rtu:point" of statuses, analogs and accums; at least one list is not empty.</summary>
public class TmInfoRequest : EndpointRequest
{
    public string Statuses { get; set; } = string.Empty;

    public string Analogs { get; set; } = string.Empty;

    public string Accums { get; set; } = string.Empty;
}

public class TmInfoResponse : EndpointResponse
{
    public List<TmStatusInfoDto> Statuses { get; set; } = [];

    public List<TmAnalogInfoDto> Analogs { get; set; } = [];

    public List<TmAccumInfoDto> Accums { get; set; } = [];
}

/// <summary>Properties of a status; Captions are off/on/break/malfunction, CommandCaptions off/on, FlagN name/off/on (null when the flag is unused).</summary>
public class TmStatusInfoDto
{
    public string TmAddr { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public int ClassId { get; set; }

    /// <summary>
    /// Only statuses carry HasTelecontrol; analogs carry HasTeleregulation instead, and accums
    /// carry neither.
    /// </summary>
    public bool HasTelecontrol { get; set; }

    /// <summary>
    /// The items are nullable strings, so a single caption may be missing while the list itself is
    /// present; the list defaults to empty.
    /// </summary>
    public List<string?> Captions { get; set; } = [];

    public List<string?> CommandCaptions { get; set; } = [];

    /// <summary>
    /// Here the whole list may be null for an unused flag, unlike Captions, where only single items
    /// may be null.
    /// </summary>
    public List<string?>? Flag1 { get; set; }

    public List<string?>? Flag2 { get; set; }

    public List<string?>? Flag3 { get; set; }

    public List<string?>? Flag4 { get; set; }
}

public class TmAnalogInfoDto
{
    public string TmAddr { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public int ClassId { get; set; }

    public string Unit { get; set; } = string.Empty;

    public bool HasTeleregulation { get; set; }
}

public class TmAccumInfoDto
{
    public string TmAddr { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public int ClassId { get; set; }

    public string Unit { get; set; } = string.Empty;
}

public class TmInfoData : EndpointData<TmInfoRequest, TmInfoResponse>
{
    public TmInfoData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/tm/info";
    }
}
