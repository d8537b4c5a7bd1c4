namespace Belbeno.Oik.Web.Shared.EndpointModels.Tm;

/// <summary>Comma-separated addresses "ch:rtu:point" of statuses, analogs and accums; at least one list is not empty.</summary>
public class TmRequest : EndpointRequest
{
    public string Statuses { get; set; } = string.Empty;

    public string Analogs { get; set; } = string.Empty;

    public string Accums { get; set; } = string.Empty;
}

public class TmResponse : EndpointResponse
{
    public List<TmStatusDto> Statuses { get; set; } = [];

    public List<TmAnalogDto> Analogs { get; set; } = [];

    public List<TmAccumDto> Accums { get; set; } = [];
}

public class TmData : EndpointData<TmRequest, TmResponse>
{
    public TmData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/tm";
    }
}
