/*
 * Returns every row of the scheme customization table, each with its customization id, value,
 * voltage level and color. Dapper maps each row to a Dto, and the Dtos are appended to the
 * response list.
 */
using Dapper;
using FastEndpoints;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Shared.EndpointModels.Settings;

namespace Belbeno.Oik.Web.Endpoints.Settings;

public class SchemeCustomizationsEndpoint : OikEndpointWithoutRequest<SchemeCustomizationsResponse> {
  private readonly IUserInfrastructure _infr;

  public SchemeCustomizationsEndpoint(IUserInfrastructure infr) {
    _infr = infr;
  }

  public override void Configure() {
    Configure(new SchemeCustomizationsData());
  }

  public override async Task HandleAsync(CancellationToken ct) {
    using var sql = _infr.CreateOikSqlConnection();
    await sql.OpenAsync(ct);

    // The query has no ORDER BY, so the row order is left to the database.
    const string commandText = """
                        SELECT customization_id, value, voltage_level, color
                        FROM oik_sch_customizations
                        """;
    var customizations = await sql.DbConnection.QueryAsync<SchemeCustomizationsResponse.Dto>(commandText);
    Response.Customizations.AddRange(customizations);
  }
}
