using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.Shared.EndpointModels.Commands;

/// <summary>Sets or (with no comment, time and tag) clears the note of an event (Elix) or of a user action (UserActionId).</summary>
public class SetEventNotesRequest : EndpointRequest
{
    public TmEventElixDto? Elix { get; set; }

    public long? UserActionId { get; set; }

    public DateTime? EventTime { get; set; }

    public string? Comment { get; set; }

    public DateTime? Time { get; set; }

    public Guid? TagId { get; set; }
}

public class SetEventNotesData : EndpointWithoutResponseData<SetEventNotesRequest>
{
    public SetEventNotesData()
    {
        HttpMethod = HttpMethod.Post;
        Route = "api/commands/set-event-notes";
    }
}
