/*
 * Describes the GET endpoint api/tm/values-from-retro, which takes the same three address lists as
 * api/tm/values plus an optional Time, and returns archived statuses, analogs and accums.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Tm;

/// <summary>Comma-separated addresses "ch:rtu:point" of statuses, analogs and accums; at least one list is not empty.</summary>
public class TmValuesFromRetroRequest : EndpointRequest
{
    public string Statuses { get; set; } = string.Empty;

    public string Analogs { get; set; } = string.Empty;

    public string Accums { get; set; } = string.Empty;

    /// <summary>The moment whose archived values are wanted.</summary>
    public DateTime? Time { get; set; }
}

/// <summary>
/// The lists are typed per tag kind, so statuses keep an integer Status while analogs and accums
/// keep float values.
/// </summary>
public class TmValuesFromRetroResponse : EndpointResponse
{
    public List<TmStatusValueFromRetroDto> Statuses { get; set; } = [];

    public List<TmAnalogValueFromRetroDto> Analogs { get; set; } = [];

    public List<TmAccumValueFromRetroDto> Accums { get; set; } = [];
}

/// <summary>
/// Unlike TmStatusValueDto, the archived records carry no change time, only the address, the status
/// or value, and the flags.
/// </summary>
public class TmStatusValueFromRetroDto
{
    public string TmAddr { get; set; } = string.Empty;

    public int Status { get; set; }

    public int Flags { get; set; }
}

public class TmAnalogValueFromRetroDto
{
    public string TmAddr { get; set; } = string.Empty;

    public float Value { get; set; }

    public int Flags { get; set; }
}

public class TmAccumValueFromRetroDto
{
    public string TmAddr { get; set; } = string.Empty;

    public float Value { get; set; }

    public int Flags { get; set; }
}

public class TmValuesFromRetroData : EndpointData<TmValuesFromRetroRequest, TmValuesFromRetroResponse>
{
    public TmValuesFromRetroData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/tm/values-from-retro";
    }
}
