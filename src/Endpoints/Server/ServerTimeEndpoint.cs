/*
 * Returns the system time reported by the data API; the handler only awaits that call and stores
 * the result in Response.Time.
 */
using FastEndpoints;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Shared.EndpointModels.Server;

namespace Belbeno.Oik.Web.Endpoints.Server;

public class ServerTimeEndpoint : OikEndpointWithoutRequest<ServerTimeResponse> {
  private readonly IUserInfrastructure _infr;

  public ServerTimeEndpoint(IUserInfrastructure infr) {
    _infr = infr;
  }

  public override void Configure() {
    Configure(new ServerTimeData());
  }

  public override async Task HandleAsync(CancellationToken ct) {
    Response.Time = await _infr.OikDataApi.GetSystemTime();
  }
}
