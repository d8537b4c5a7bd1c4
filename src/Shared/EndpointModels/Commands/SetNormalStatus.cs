/*
 * Describes POST api/commands/set-normal-status, which sends one status address and a
 * TmCommandNormalStatus from the shared models.
 */
using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.Shared.EndpointModels.Commands;

public class SetNormalStatusRequest : EndpointRequest
{
    public string Status { get; set; } = string.Empty;

    /// <summary>
    /// When this field is omitted, the enum keeps its default value of zero.
    /// </summary>
    public TmCommandNormalStatus NormalStatus { get; set; }
}

public class SetNormalStatusData : EndpointWithoutResponseData<SetNormalStatusRequest>
{
    public SetNormalStatusData()
    {
        HttpMethod = HttpMethod.Post;
        Route = "api/commands/set-normal-status";
    }
}
