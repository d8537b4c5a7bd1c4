/*
 * Returns the application configuration by mapping the injected AppConfig onto AppConfigResponse
 * with Mapster. The handler is synchronous and returns a completed task.
 */
using FastEndpoints;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Models;
using Belbeno.Oik.Web.Shared.EndpointModels.Settings;
using Mapster;

namespace Belbeno.Oik.Web.Endpoints.Settings; 

public class AppConfigEndpoint : OikEndpointWithoutRequest<AppConfigResponse> {
  private readonly IUserInfrastructure _infr;
  private readonly AppConfig _config;

  public AppConfigEndpoint(IUserInfrastructure infr, AppConfig config) {
    _infr = infr; 
    _config = config;
  }

  public override void Configure() {
    Configure(new AppConfigData());
  }

  public override Task HandleAsync(CancellationToken ct) {
    // Adapt builds a new response object from the injected AppConfig on each request.
    Response = _config.Adapt<AppConfigResponse>();
    return Task.CompletedTask;
  }
}
