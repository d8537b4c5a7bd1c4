/*
 * Reports the current host and server name from the data API and flags the server as online when a
 * host comes back.
 */
using FastEndpoints;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Shared.EndpointModels.Server;

namespace Belbeno.Oik.Web.Endpoints.Server;

public class ServerEndpoint : OikEndpointWithoutRequest<ServerResponse>
{
  private readonly IUserInfrastructure _infr;

  public ServerEndpoint(IUserInfrastructure infr)
  {
    _infr = infr;
  }

  public override void Configure()
  {
    Configure(new ServerData());
  }

  public override async Task HandleAsync(CancellationToken ct) {
    var (host, server) = await _infr.OikDataApi.GetCurrentServerName();
    // A null or empty host leaves the response as created, including IsOnline.
    if (!string.IsNullOrEmpty(host)) {
      Response.Host = host;
      Response.Server = server;
      Response.IsOnline = true;
    }
  }
}
