/*
 * Describes POST api/commands/teleregulate. It sends an analog address, a TmRegulateCommand, an
 * optional integer code or float value, and an OverrideControlScript flag.
 */
using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.Shared.EndpointModels.Commands;

public class TeleregulateRequest : EndpointRequest
{
    public string Analog { get; set; } = string.Empty;

    /// <summary>
    /// Code and Value are both nullable, so a request fills in only the one its command uses.
    /// </summary>
    public TmRegulateCommand Command { get; set; }

    /// <summary>Used by ToCode.</summary>
    public int? Code { get; set; }

    /// <summary>Used by ToValue.</summary>
    public float? Value { get; set; }

    public bool OverrideControlScript { get; set; }
}

public class TeleregulateData : EndpointWithoutResponseData<TeleregulateRequest>
{
    public TeleregulateData()
    {
        HttpMethod = HttpMethod.Post;
        Route = "api/commands/teleregulate";
    }
}
