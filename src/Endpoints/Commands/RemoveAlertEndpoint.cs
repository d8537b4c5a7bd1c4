/*
 * Removes one alert through the data API, but only for users holding the ManageAlerts permission;
 * everyone else gets 403 and nothing is removed. The validator rejects a null or empty Id before
 * HandleAsync runs.
 */
namespace Belbeno.Oik.Web.Endpoints.Commands;

public class RemoveAlertEndpoint : OikEndpointWithoutResponse<RemoveAlertRequest>
{
  private readonly IUserInfrastructure _infr;
  private readonly IUserInfo _user;
  private readonly SecurityConfig _securityConfig;

  public RemoveAlertEndpoint(IUserInfrastructure infr, IUserInfo user, SecurityConfig securityConfig)
  {
    _infr = infr;
    _user = user;
    _securityConfig = securityConfig;
  }

  public override void Configure()
  {
    Configure(new RemoveAlertData());
  }


  public override async Task HandleAsync(RemoveAlertRequest request, CancellationToken ct)
  {
    if (!_user.Can(UserPermissions.ManageAlerts, _securityConfig))
    {
      await Send.ForbiddenAsync(ct);

      return;
    }


    await _infr.OikDataApi.RemoveAlert(request.Id);
  }


  public class RequestValidator : Validator<RemoveAlertRequest>
  {
    public RequestValidator()
    {
      RuleFor(q => q.Id)
        .NotNull()
        .NotEmpty();
    }
  }
}
