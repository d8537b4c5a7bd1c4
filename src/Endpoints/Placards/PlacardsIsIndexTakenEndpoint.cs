/*
 * Answers whether a placard index is already in use within a placard type among active placards.
 * The query returns one boolean from EXISTS, which goes straight into Response.Result.
 */
using Dapper;
using FastEndpoints;
using FluentValidation;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Shared.EndpointModels.Placards;

namespace Belbeno.Oik.Web.Endpoints.Placards;

public class PlacardsIsIndexTakenEndpoint : OikEndpoint<PlacardsIsIndexTakenRequest, PlacardsIsIndexTakenResponse> {
  private readonly IUserInfrastructure _infr;

  public PlacardsIsIndexTakenEndpoint(IUserInfrastructure infr) {
    _infr = infr;
  }

  public override void Configure() {
    Configure(new PlacardsIsIndexTakenData());
  }

  public override async Task HandleAsync(PlacardsIsIndexTakenRequest request, CancellationToken ct) {
    using var sql = _infr.CreateOikSqlConnection();
    await sql.OpenAsync(ct);

    // EXISTS always yields exactly one row, so QuerySingleAsync does not fail when nothing
    // matches. For TypeId 3 and Index 7 it is true as soon as any active placard has that pair.
    const string commandText = """
                             SELECT EXISTS(
                               SELECT 1 
                               FROM oik_placards_active 
                               WHERE type_id = @TypeId AND index = @Index
                              )
                             """;
    Response.Result = await sql.DbConnection.QuerySingleAsync<bool>(commandText, new { request.TypeId, request.Index});
  }

  /// <summary>
  /// Only TypeId is checked here; Index goes to the query as sent.
  /// </summary>
  public class RequestValidator : Validator<PlacardsIsIndexTakenRequest> {
    public RequestValidator() {
      RuleFor(q => q.TypeId).NotNull().NotEmpty();
    }
  }
}
