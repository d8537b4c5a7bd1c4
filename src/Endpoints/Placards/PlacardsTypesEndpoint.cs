/*
 * Returns every placard type with its name, action and icon. Each row of one query is mapped to a
 * Dto and appended to the response list.
 */
using Dapper;
using FastEndpoints;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Shared.EndpointModels.Placards;

namespace Belbeno.Oik.Web.Endpoints.Placards;

public class PlacardsTypesEndpoint : OikEndpointWithoutRequest<PlacardTypesResponse> {
  private readonly IUserInfrastructure _infr;

  public PlacardsTypesEndpoint(IUserInfrastructure infr) {
    _infr = infr;
  }

  public override void Configure() {
    Configure(new PlacardTypesData());
  }

  public override async Task HandleAsync(CancellationToken ct) {
    using var sql = _infr.CreateOikSqlConnection();
    await sql.OpenAsync(ct);

    // Icons come along in bulk here, while the single-icon endpoint fetches one type's bytes by
    // id. Rows are ordered by id.
    const string commandText = """
      SELECT id, name, action, icon
      FROM oik_placards_types
      ORDER BY id
      """;

    var result = await sql.DbConnection.QueryAsync<PlacardTypesResponse.Dto>(commandText);
    Response.Placards.AddRange(result);
  }
}
