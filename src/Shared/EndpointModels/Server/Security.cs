/*
 * Describes the GET endpoint api/server/security. Its request derives from
 * AnonymousEndpointRequest and has no members of its own, and its answer holds three permission
 * flags and an optional AutoUsername and AutoPassword.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Server;

public class SecurityRequest : AnonymousEndpointRequest;

public class SecurityResponse : EndpointResponse
{
    public bool AllowAnonymous { get; set; }

    public bool AllowCommands { get; set; }

    public bool AllowTelecontrol { get; set; }

    public string? AutoUsername { get; set; }

    public string? AutoPassword { get; set; }
}

public class SecurityData : EndpointData<SecurityRequest, SecurityResponse>
{
    public SecurityData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/server/security";
    }
}
