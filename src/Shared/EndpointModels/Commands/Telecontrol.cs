/*
 * Describes POST api/commands/telecontrol. It sends a status address, a TmTelecontrolCommand and
 * an OverrideControlScript flag, which is false by default.
 */
using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.Shared.EndpointModels.Commands;

public class TelecontrolRequest : EndpointRequest
{
    public string Status { get; set; } = string.Empty;

    public TmTelecontrolCommand Command { get; set; }

    public bool OverrideControlScript { get; set; }
}

public class TelecontrolData : EndpointWithoutResponseData<TelecontrolRequest>
{
    public TelecontrolData()
    {
        HttpMethod = HttpMethod.Post;
        Route = "api/commands/telecontrol";
    }
}
