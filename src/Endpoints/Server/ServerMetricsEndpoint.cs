/*
 * Fetches server info from the TMS API, copies the matching fields with Mapster, then fills the
 * type, version and build time by splitting the Description text.
 */
using FastEndpoints;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Shared.EndpointModels.Server;
using Belbeno.Oik.Tm.Utils;
using Mapster;

namespace Belbeno.Oik.Web.Endpoints.Server;

public class ServerMetricsEndpoint : OikEndpointWithoutRequest<ServerMetricsResponse> {
  private readonly IUserInfrastructure _infr;

  public ServerMetricsEndpoint(IUserInfrastructure infr) {
    _infr = infr;
  }

  public override void Configure() {
    Configure(new ServerMetricsData());
  }

  public override async Task HandleAsync(CancellationToken ct) {
    var serverInfo = await _infr.TmsApi.GetServerInfo();

    var result = serverInfo.Adapt<ServerMetricsResponse>();
    // The description "Kind, Ver 5, Built T" gives ServerType "Kind", ServerVersion "5" and a
    // BuildTime parsed from "T". With fewer than three parts, these fields keep their mapped
    // values.
    var split = serverInfo.Description.Split(", ");
    if (split.Length >= 3) {
      result.ServerType = split[0];
      result.ServerVersion = split[1].Split(" ").ElementAtOrDefault(1) ?? string.Empty;
      result.BuildTime = DateUtil.GetDateFromTmString(split[2].Split(" ").ElementAtOrDefault(1));
    }

    Response = result;
  }
}
