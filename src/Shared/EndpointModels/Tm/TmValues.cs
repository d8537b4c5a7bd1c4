/*
 * Describes the GET endpoint api/tm/values, which takes three comma-separated address lists and
 * returns current values only. Each status, analog or accum record holds its address, its status
 * or value, its flags and an optional change time.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Tm;

/// <summary>Comma-separated addresses "ch:rtu:point" of statuses, analogs and accums; at least one list is not empty.</summary>
public class TmValuesRequest : EndpointRequest
{
    public string Statuses { get; set; } = string.Empty;

    public string Analogs { get; set; } = string.Empty;

    public string Accums { get; set; } = string.Empty;
}

public class TmValuesResponse : EndpointResponse
{
    public List<TmStatusValueDto> Statuses { get; set; } = [];

    public List<TmAnalogValueDto> Analogs { get; set; } = [];

    public List<TmAccumValueDto> Accums { get; set; } = [];
}

/// <summary>
/// Unlike TmStatusDto, these value records carry no name, class or unit; the TmInfo endpoint
/// returns those properties separately.
/// </summary>
public class TmStatusValueDto
{
    public string TmAddr { get; set; } = string.Empty;

    public int Status { get; set; }

    public int Flags { get; set; }

    /// <summary>
    /// Nullable, so a value may come without its change time.
    /// </summary>
    public DateTime? ChangeTime { get; set; }
}

public class TmAnalogValueDto
{
    public string TmAddr { get; set; } = string.Empty;

    public float Value { get; set; }

    public int Flags { get; set; }

    public DateTime? ChangeTime { get; set; }
}

public class TmAccumValueDto
{
    public string TmAddr { get; set; } = string.Empty;

    public float Value { get; set; }

    public int Flags { get; set; }

    public DateTime? ChangeTime { get; set; }
}

public class TmValuesData : EndpointData<TmValuesRequest, TmValuesResponse>
{
    public TmValuesData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/tm/values";
    }
}
