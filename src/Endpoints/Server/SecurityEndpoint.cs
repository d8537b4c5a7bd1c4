/*
 * Returns the server's security configuration by mapping the injected SecurityConfig onto
 * SecurityResponse with Mapster.
 */
using FastEndpoints;
using Belbeno.Oik.Web.Models;
using Belbeno.Oik.Web.Shared.EndpointModels.Server;
using Mapster;

namespace Belbeno.Oik.Web.Endpoints.Server;

public class SecurityEndpoint : OikEndpoint<SecurityRequest, SecurityResponse> {
  private readonly SecurityConfig _securityConfig;

  public SecurityEndpoint(SecurityConfig securityConfig) {
    _securityConfig = securityConfig;
  }

  public override void Configure() {
    Configure(new SecurityData());
  } 
  
  /// <summary>
  /// Nothing from the request is read, and the work is synchronous, so a completed task is
  /// returned.
  /// </summary>
  public override Task HandleAsync(SecurityRequest request, CancellationToken ct) {
    Response = _securityConfig.Adapt<SecurityResponse>();
    return Task.CompletedTask;
  }
}
