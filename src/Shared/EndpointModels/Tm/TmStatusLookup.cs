namespace Belbeno.Oik.Web.Shared.EndpointModels.Tm;

public class TmStatusLookupRequest : EndpointRequest
{
    /// <summary>Status value to look for (0 or 1), null for any.</summary>
    public int? S2Status { get; set; }

    /// <summary>Comma-separated class ids.</summary>
    public string ClassIds { get; set; } = string.Empty;

    /// <summary>Bits of the TM server's tag flags.</summary>
    public int? Flags { get; set; }

    public int? ChangeTimeOption { get; set; }

    public int? ChangeTimeMinutes { get; set; }

    public int? UpdateTimeOption { get; set; }

    public int? UpdateTimeMinutes { get; set; }
}

public class TmStatusLookupResponse : EndpointResponse
{
    /// <summary>Number of statuses found; at most 1000 are listed.</summary>
    public int TotalCount { get; set; }

    public List<TmStatusFullDto> Statuses { get; set; } = [];
}

/// <summary>State and properties of a status; the caption lists as in TmStatusInfoDto.</summary>
public class TmStatusFullDto
{
    public string TmAddr { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public int Status { get; set; }

    public int Flags { get; set; }

    public int ClassId { get; set; }

    public DateTime? ChangeTime { get; set; }

    public List<string> Captions { get; set; } = [];

    public List<string> CommandCaptions { get; set; } = [];

    public List<string>? Flag1 { get; set; }

    public List<string>? Flag2 { get; set; }

    public List<string>? Flag3 { get; set; }

    public List<string>? Flag4 { get; set; }
}

public class TmStatusLookupData : EndpointData<TmStatusLookupRequest, TmStatusLookupResponse>
{
    public TmStatusLookupData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/tm/status-lookup";
    }
}
