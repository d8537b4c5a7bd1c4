/*
 * Lists all active placards, newest first, with their type name and the document that holds their
 * scheme. One query joins the active placard table to the type, scheme and document tables. Dapper
 * maps each row to a Dto, and the rows are appended to the response list.
 */
using Dapper;
using FastEndpoints;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Shared.EndpointModels.Placards;
using Mapster;

namespace Belbeno.Oik.Web.Endpoints.Placards;

public class PlacardsEndpoint : OikEndpointWithoutRequest<PlacardsResponse> {
  private readonly IUserInfrastructure _infr;

  public PlacardsEndpoint(IUserInfrastructure infr) {
    _infr = infr;
  }

  public override void Configure() {
    Configure(new PlacardsData());
  }

  public override async Task HandleAsync(CancellationToken ct) {
    using var sql = _infr.CreateOikSqlConnection();
    await sql.OpenAsync(ct);

    // These are LEFT joins, so a placard with an unknown type, or with a scheme that has no
    // document, still appears, with type_name or the location fields null.
    const string commandText = """
                        SELECT pl.id, pl.type_id, pl.created_time, pl.operator, pl.index, pl.comment, 
                               pl.tob_scheme, pl.tob_type, pl.tob_object, 
                               t.name AS type_name,
                               doc.id AS location_scheme_id, doc.name AS location_scheme,
                               pl.equipment_name
                        FROM oik_placards_active AS pl
                          LEFT JOIN oik_placards_types AS t ON t.id = pl.type_id
                          LEFT JOIN oik_doc_scheme AS sch ON sch.scheme_id = pl.tob_scheme
                          LEFT JOIN oik_doc AS doc ON doc.id = sch.id
                        ORDER BY pl.created_time DESC
                        """;
    var result = await sql.DbConnection.QueryAsync<PlacardsResponse.Dto>(commandText);
    Response.Placards.AddRange(result);
  }
}
