namespace Belbeno.Oik.Web.Shared.EndpointModels.Events;

public class EventsArchiveRequest : EndpointRequest
{
    public DateTime? StartTime { get; set; }

    public DateTime? EndTime { get; set; }

    /// <summary>Event types, bits of the TM server's event type flags.</summary>
    public int Types { get; set; }

    /// <summary>Importances, bits of the TM server's importance flags.</summary>
    public int Importances { get; set; }

    /// <summary>Comma-separated status addresses "ch:rtu:point".</summary>
    public string Statuses { get; set; } = string.Empty;

    /// <summary>Comma-separated analog addresses "ch:rtu:point".</summary>
    public string Analogs { get; set; } = string.Empty;

    /// <summary>Comma-separated status class ids.</summary>
    public string StatusClassIds { get; set; } = string.Empty;

    /// <summary>Comma-separated user action category names.</summary>
    public string UserActionsCategories { get; set; } = string.Empty;

    public int Source { get; set; }

    public bool ExcludeFromReserve { get; set; }

    public bool? HasNoteComment { get; set; }

    public bool? HasNoteTime { get; set; }

    /// <summary>Comma-separated note tag ids (GUIDs).</summary>
    public string NoteTagIds { get; set; } = string.Empty;

    /// <summary>Comma-separated RTUs "rtu" and RTU channels "rtu:channel", e.g. "33,12:0".</summary>
    public string Equipment { get; set; } = string.Empty;
}

public class EventsArchiveResponse : EndpointResponse
{
    /// <summary>Number of events returned (at most the server's limit).</summary>
    public int Count { get; set; }

    /// <summary>Number of events found.</summary>
    public int TotalCount { get; set; }

    public List<SharedEventDto> Events { get; set; } = [];
}

public class EventsArchiveData : EndpointData<EventsArchiveRequest, EventsArchiveResponse>
{
    public EventsArchiveData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/events/archive";
    }
}
