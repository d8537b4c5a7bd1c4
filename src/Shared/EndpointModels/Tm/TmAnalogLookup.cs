/*
 * Describes the GET endpoint api/tm/analog-lookup, which filters analogs by class ids, flags and
 * optional change-time and update-time conditions. It returns a total count together with a list
 * of full analog records.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Tm;

public class TmAnalogLookupRequest : EndpointRequest
{
    /// <summary>Comma-separated class ids.</summary>
    public string ClassIds { get; set; } = string.Empty;

    /// <summary>Bits of the TM server's tag flags.</summary>
    public int? Flags { get; set; }

    /// <summary>
    /// Nullable, as is the minutes field beside it, so the request can leave the change-time
    /// condition unset; the update-time pair below works the same way.
    /// </summary>
    public int? ChangeTimeOption { get; set; }

    public int? ChangeTimeMinutes { get; set; }

    public int? UpdateTimeOption { get; set; }

    public int? UpdateTimeMinutes { get; set; }
}

public class TmAnalogLookupResponse : EndpointResponse
{
    /// <summary>Number of analogs found; at most 1000 are listed.</summary>
    public int TotalCount { get; set; }

    public List<TmAnalogFullDto> Analogs { get; set; } = [];
}

/// <summary>
/// Unlike TmAnalogDto in TmDtos, this record also carries ClassId, matching the class ids the
/// lookup filters on.
/// </summary>
public class TmAnalogFullDto
{
    public string TmAddr { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public float Value { get; set; }

    public string Unit { get; set; } = string.Empty;

    public int Flags { get; set; }

    public int ClassId { get; set; }

    public DateTime? ChangeTime { get; set; }
}

public class TmAnalogLookupData : EndpointData<TmAnalogLookupRequest, TmAnalogLookupResponse>
{
    public TmAnalogLookupData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/tm/analog-lookup";
    }
}
