/*
 * Removes several alerts in one request, using the same ManageAlerts check and 403 answer as the
 * single-alert endpoint.
 */
namespace Belbeno.Oik.Web.Endpoints.Commands;

public class RemoveAlertsEndpoint : OikEndpointWithoutResponse<RemoveAlertsRequest>
{
  private readonly IUserInfrastructure _infr;
  private readonly IUserInfo _user;
  private readonly SecurityConfig _securityConfig;

  public RemoveAlertsEndpoint(IUserInfrastructure infr, IUserInfo user, SecurityConfig securityConfig)
  {
    _infr = infr;
    _user = user;
    _securityConfig = securityConfig;
  }

  public override void Configure()
  {
    Configure(new RemoveAlertsData());
  }


  public override async Task HandleAsync(RemoveAlertsRequest request, CancellationToken ct)
  {
    if (!_user.Can(UserPermissions.ManageAlerts, _securityConfig))
    {
      await Send.ForbiddenAsync(ct);

      return;
    }


    // The validator only ensures the list itself is non-empty, so blank ids inside it are skipped
    // here; for example, Ids a, empty, b makes two calls. Removals run one after another, so if
    // one throws, those before it stay removed.
    foreach (var id in request.Ids.Where(id => id.Length > 0))
    {
      await _infr.OikDataApi.RemoveAlert(id);
    }
  }


  public class RequestValidator : Validator<RemoveAlertsRequest>
  {
    public RequestValidator()
    {
      RuleFor(q => q.Ids)
        .NotNull()
        .NotEmpty();
    }
  }
}
