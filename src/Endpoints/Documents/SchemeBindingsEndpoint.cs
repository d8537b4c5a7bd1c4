/*
 * Returns the bindings of the scheme attached to a document. The request id is first resolved to a
 * scheme id in oik_doc_scheme. The scheme's own bindings and the bindings taken from each
 * binding's parent object are then read over that same connection. Both sets are returned together
 * as a single list.
 */
using Dapper;
using FastEndpoints;
using FluentValidation;
using Belbeno.Oik.Tm;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Shared.EndpointModels.Documents;

namespace Belbeno.Oik.Web.Endpoints.Documents;

public class SchemeBindingsEndpoint : OikEndpoint<SchemeBindingsRequest, SchemeBindingsResponse>
{
  private readonly IUserInfrastructure _infr;

  public SchemeBindingsEndpoint(IUserInfrastructure infr)
  {
    _infr = infr;
  }

  public class RequestValidator : Validator<SchemeBindingsRequest>
  {
    public RequestValidator()
    {
      RuleFor(q => q.Id).NotNull().NotEmpty();
    }
  }

  public override void Configure()
  {
    Configure(new SchemeBindingsData());
  }

  public override async Task HandleAsync(SchemeBindingsRequest request, CancellationToken ct)
  {
    Npgsql.NpgsqlConnection.ClearAllPools();
    using var sql = _infr.CreateOikSqlConnection();
    const string q1 = "SELECT scheme_id FROM oik_doc_scheme WHERE id = @Id";
    await sql.OpenAsync(ct);
    var schemeId = await sql.DbConnection.QueryFirstOrDefaultAsync<int>(q1, new { request.Id });
    // QueryFirstOrDefaultAsync<int> yields 0 when no oik_doc_scheme row matches, so 0 counts as a
    // missing document and no binding query runs.
    if (schemeId == 0)
    {
      await Send.NotFoundAsync(ct);
      return;
    }
    const string query = """
                         SELECT binding_type, tob_scheme, tob_type, tob_object, 
                                             tma, tma_type, name, value, 
                                             parent_scheme, parent_type, parent_object
                                    FROM oik_sch_bindings
                                    WHERE tob_scheme = @SchemeId
                                    ORDER BY order_ix, binding_type
                         """;
    // Reads the scheme's own bindings, ordered by order_ix then binding_type; their parent_scheme,
    // parent_type and parent_object columns drive the next query.
    var bindings = await sql.DbConnection.QueryAsync<SchemeBindingsResponse.Dto>(query, new { SchemeId = schemeId });
    // For each binding of this scheme, selects the bindings of its parent object, matched on
    // scheme, type and object. They are reported under the child's tob_scheme, tob_type and
    // tob_object so they read as the child's own; parent columns are not selected here.
    const string qj = """
                         SELECT pb.binding_type, b.tob_scheme, b.tob_type, b.tob_object,
                                               pb.tma, pb.tma_type, pb.name, pb.value
                                        FROM oik_sch_bindings b
                                      RIGHT JOIN oik_sch_bindings pb ON b.parent_scheme = pb.tob_scheme AND 
                                                                        b.parent_type = pb.tob_type AND
                                                                        b.parent_object = pb.tob_object
                                      WHERE b.tob_scheme = @SchemeId
                                      ORDER BY b.order_ix, pb.binding_type
                      """;
    var parentBindings = await sql.DbConnection.QueryAsync<SchemeBindingsResponse.Dto>(qj, new { SchemeId = schemeId });
    // Own bindings come first, followed by the parent-derived ones; each part keeps its own query
    // order.
    Response.Bindings.AddRange(bindings.Concat(parentBindings));
  }
}
