/*
 * Records a backdated manual value for an analog tag and broadcasts it. After the ShortTtk
 * permission check, the address string is parsed as an analog address and the tag's properties and
 * class data are loaded. The value is then stored at the requested time, and an MQTT message is
 * published with the tag's full address, name, formatted value and time.
 */
namespace Belbeno.Oik.Web.Endpoints.Commands;

public class SetAnalogBackdateManuallyEndpoint : OikEndpointWithoutResponse<SetAnalogBackdateManuallyRequest>
{
  private readonly IUserInfrastructure _infr;
  private readonly IUserInfo _user;
  private readonly IMqService _mqService;
  private readonly SecurityConfig _securityConfig;

  public SetAnalogBackdateManuallyEndpoint(IUserInfrastructure infr, IUserInfo user,
    IMqService mqService, SecurityConfig securityConfig)
  {
    _infr = infr;
    _user = user;
    _mqService = mqService;
    _securityConfig = securityConfig;
  }

  public override void Configure()
  {
    Configure(new SetAnalogBackdateManuallyData());
  }


  public override async Task HandleAsync(SetAnalogBackdateManuallyRequest request, CancellationToken ct)
  {
    if (!_user.Can(UserPermissions.ShortTtk, _securityConfig))
    {
      await Send.ForbiddenAsync(ct);

      return;
    }


    if (!TmAddr.TryParse(request.Analog, out var aTmAddr, TmType.Analog))
    {
      // ThrowError ends the request with a validation error, so the code below runs only with a
      // parsed address.
      ThrowError(r => r.Analog, L.ValidationError_InvalidTmAddrNoDetails);
    }

    var analog = new TmAnalog(aTmAddr);

    // Loads the tag's properties and class data onto the object before its Name and value
    // formatting are used in the message below.
    await _infr.OikDataApi.UpdateTagPropertiesAndClassData(analog);
    // The null-forgiving reads of Value and Time rely on RequestValidator having rejected a
    // missing Value or Time before HandleAsync runs.
    await _infr.OikDataApi.SetAnalogBackdateManually(analog, request.Value!.Value, request.Time!.Value);


    var mqttObj = new MqttTmTagSetBackdate
    {
      TagFullTma = analog.TmAddr.ToFullTma(),
      TagName = analog.Name,
      ValueToDisplay = analog.FakeValueWithUnitString(request.Value.Value),
      Time = request.Time.Value
    };
    await _mqService.Publish(MqttKnownTopic.TmTagSetManuallyBackdate, mqttObj);
  }


  public class RequestValidator : Validator<SetAnalogBackdateManuallyRequest>
  {
    public RequestValidator()
    {
      RuleFor(q => q.Analog)
        .NotNull()
        .NotEmpty();

      RuleFor(q => q.Value)
        .NotNull();

      RuleFor(q => q.Time)
        .NotNull()
        .NotEmpty();
    }
  }
}
