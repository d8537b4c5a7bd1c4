/*
 * Sends the global application settings JSON, stored in the item table under a fixed item id. The
 * string goes out as it is, with status 200.
 */
using Dapper;
using FastEndpoints;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Shared.EndpointModels;
using Belbeno.Oik.Web.Shared.EndpointModels.Settings;
using System;
using System.Xml.Serialization;

namespace Belbeno.Oik.Web.Endpoints.Settings; 

public class GlobalSettingsEndpoint : OikEndpointWithBytesResponse<EmptyEndpointRequest> {
  private readonly IUserInfrastructure _infr;
  /// <summary>
  /// The row id in oik_itembynumid that holds the global settings; it is interpolated straight into
  /// the query text.
  /// </summary>
  private const int ItemIdForAppSettings = 100;

  public GlobalSettingsEndpoint(IUserInfrastructure infr) {
    _infr = infr;
  }

  public override void Configure() {
    Configure(new GlobalSettingsData());
  }

  public override async Task HandleAsync(EmptyEndpointRequest req, CancellationToken ct) {
    using var sql = _infr.CreateOikSqlConnection();
    await sql.OpenAsync(ct);

    string commandText = $"""
                         SELECT json1
                         FROM oik_itembynumid
                         WHERE id = {ItemIdForAppSettings}
                         """;
    string? json = await sql.DbConnection.QueryFirstOrDefaultAsync<string?>(commandText);
    // When there is no row, or json1 is empty, this handler sends nothing itself.
    if (!string.IsNullOrEmpty(json)) {
      await Send.StringAsync(json, 200, ResponseType, ct);
    }
  }
}
