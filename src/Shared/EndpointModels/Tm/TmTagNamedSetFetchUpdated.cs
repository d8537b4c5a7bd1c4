/*
 * Describes the GET endpoint api/tm/tag-named-set-fetch-updated. Its request and response match
 * the fetch-all endpoint field for field: they name one set per tag type and return status, analog
 * and accum records from TmRecordDtos.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Tm;

/// <summary>Names of the named sets to read; empty names are skipped.</summary>
public class TmTagNamedSetFetchUpdatedRequest : EndpointRequest
{
    public string NameStatuses { get; set; } = string.Empty;

    public string NameAnalogs { get; set; } = string.Empty;

    public string NameAccums { get; set; } = string.Empty;
}

public class TmTagNamedSetFetchUpdatedResponse : EndpointResponse
{
    public List<TmStatusRecordDto> Statuses { get; set; } = [];

    public List<TmAnalogRecordDto> Analogs { get; set; } = [];

    public List<TmAccumRecordDto> Accums { get; set; } = [];
}

public class TmTagNamedSetFetchUpdatedData : EndpointData<TmTagNamedSetFetchUpdatedRequest, TmTagNamedSetFetchUpdatedResponse>
{
    public TmTagNamedSetFetchUpdatedData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/tm/tag-named-set-fetch-updated";
    }
}
