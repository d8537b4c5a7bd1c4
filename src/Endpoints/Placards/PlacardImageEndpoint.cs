/*
 * Returns the stored icon bytes of one placard type: the handler opens a connection, reads the
 * icon column for the requested id, and either sends the bytes or answers 404. The nested
 * validator rejects a request whose Id is null or empty before the handler runs.
 */
using Dapper;
using FastEndpoints;
using FluentValidation;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Shared.EndpointModels.Placards;

namespace Belbeno.Oik.Web.Endpoints.Placards;

public class PlacardImageEndpoint : OikEndpointWithBytesResponse<PlacardImageRequest> {
  private readonly IUserInfrastructure _infr;

  public PlacardImageEndpoint(IUserInfrastructure infr) {
    _infr = infr;
  }

  public override void Configure() {
    Configure(new PlacardImageData());
  }

  public override async Task HandleAsync(PlacardImageRequest request, CancellationToken ct) {
    using var sql = _infr.CreateOikSqlConnection();
    await sql.OpenAsync(ct);
    const string commandText = """
                        SELECT icon
                        FROM oik_placards_types
                        WHERE id = @Id
                        """;

    // A missing row and a row whose icon is NULL both come back as null here, so both end in a
    // 404.
    var bytes = await sql.DbConnection.QueryFirstOrDefaultAsync<byte[]?>(commandText, param: new { Id = request.Id });
    if (bytes is null) {
      await Send.NotFoundAsync(ct);
    } else {
      await Send.BytesAsync(bytes, null, ResponseType, cancellation: ct);
    }
  }

  public class RequestValidator : Validator<PlacardImageRequest> {
    public RequestValidator() {
      RuleFor(q => q.Id).NotNull().NotEmpty();
    }
  }
}
