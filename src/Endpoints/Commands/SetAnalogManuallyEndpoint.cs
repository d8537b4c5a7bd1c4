/*
 * Sets an analog tag's value manually through the data API, and blocks it manually as well when
 * AlsoBlockManually asks for that. Only users with ShortTtk get past the first check. The address
 * string must parse as an analog address, or a validation error ends the request. Unlike the
 * backdated variant, nothing is published afterwards.
 */
namespace Belbeno.Oik.Web.Endpoints.Commands;

public class SetAnalogManuallyEndpoint : OikEndpointWithoutResponse<SetAnalogManuallyRequest>
{
  private readonly IUserInfrastructure _infr;
  private readonly IUserInfo _user;
  private readonly SecurityConfig _securityConfig;

  public SetAnalogManuallyEndpoint(IUserInfrastructure infr, IUserInfo user, SecurityConfig securityConfig)
  {
    _infr = infr;
    _user = user;
    _securityConfig = securityConfig;
  }

  public override void Configure()
  {
    Configure(new SetAnalogManuallyData());
  }


  public override async Task HandleAsync(SetAnalogManuallyRequest request, CancellationToken ct)
  {
    if (!_user.Can(UserPermissions.ShortTtk, _securityConfig))
    {
      await Send.ForbiddenAsync(ct);

      return;
    }


    if (!TmAddr.TryParse(request.Analog, out var aTmAddr, TmType.Analog))
    {
      ThrowError(r => r.Analog, L.ValidationError_InvalidTmAddrNoDetails);
    }

    var analog = new TmAnalog(aTmAddr);

    // Value!.Value relies on the validator's NotNull rule having rejected a missing value before
    // HandleAsync runs.
    await _infr.OikDataApi.SetAnalogManually(analog, request.Value!.Value, request.AlsoBlockManually);
  }


  public class RequestValidator : Validator<SetAnalogManuallyRequest>
  {
    public RequestValidator()
    {
      RuleFor(q => q.Analog)
        .NotNull()
        .NotEmpty();

      RuleFor(q => q.Value)
        .NotNull();
    }
  }
}
