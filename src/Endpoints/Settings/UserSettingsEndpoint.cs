/*
 * Sends the current user's personal settings JSON, read from the json2 column of that user's row,
 * as a string with status 200.
 */
using FastEndpoints;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Shared.EndpointModels;
using Belbeno.Oik.Web.Shared.EndpointModels.Settings;
using Dapper;

namespace Belbeno.Oik.Web.Endpoints.Settings;

public class UserSettingsEndpoint : OikEndpointWithBytesResponse<EmptyEndpointRequest> {
  private readonly IUserInfrastructure _infr;
  private readonly IUserInfo _user;

  public UserSettingsEndpoint(IUserInfrastructure infr, IUserInfo user) {
    _infr = infr;
    _user = user;
  }

  public override void Configure() {
    Configure(new UserSettingsData());
  }

  public override async Task HandleAsync(EmptyEndpointRequest req, CancellationToken ct) {
    using var sql = _infr.CreateOikSqlConnection();
    await sql.OpenAsync(ct);

    const string commandText = """
                        SELECT json2
                        FROM oik_user
                        WHERE userid = @UserId
                        """;
    // The row is chosen by the Id of the injected IUserInfo, not by anything in the request.
    string? json = await sql.DbConnection.QueryFirstOrDefaultAsync<string?>(commandText, new { UserId = _user.Id });
    // When there is no row, or the value is empty, this handler sends nothing itself.
    if (!string.IsNullOrEmpty(json)) {
      await Send.StringAsync(json, 200, ResponseType, ct);
    }
  }
}
