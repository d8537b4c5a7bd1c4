/*
 * Records a status tag's value at a past time and then announces the change on the message queue.
 * After the permission check and address parse, the handler loads the tag's properties and class
 * data, writes the backdated value, and publishes a message. The message is built from the loaded
 * tag's name and captions, so the load has to come before it. The nested validator requires all
 * three request fields and limits Value to 0 or 1 before the handler runs.
 */
using FastEndpoints;
using FluentValidation;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Resources;
using Belbeno.Oik.Web.Shared;
using Belbeno.Oik.Web.Shared.EndpointModels.Commands;
using Belbeno.Oik.Web.Shared.Models;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm;
using Belbeno.Oik.Web.Models;
using Microsoft.AspNetCore.Authorization;
using Belbeno.Oik.Tm.Dto;

namespace Belbeno.Oik.Web.Endpoints.Commands;

/// <summary>
/// Directly sets status value manually with a past time
/// </summary>
[Authorize]
public class SetStatusBackdateManuallyEndpoint : OikEndpointWithoutResponse<SetStatusBackdateManuallyRequest>
{
    private readonly IUserInfrastructure _infr;
    private readonly IUserInfo _user;
    private readonly IMqService _mqService;
    private readonly SecurityConfig _securityConfig;

    public SetStatusBackdateManuallyEndpoint(IUserInfrastructure infr, IUserInfo user, IMqService mqService, SecurityConfig securityConfig)
    {
        _infr = infr;
        _user = user;
        _mqService = mqService;
        _securityConfig = securityConfig;
    }

    public override void Configure()
    {
        Configure(new SetStatusBackdateManuallyData());
    }

    public override async Task HandleAsync(SetStatusBackdateManuallyRequest request, CancellationToken ct)
    {
        // A user without CanSetStatusManually under the security config gets 403, and nothing is
        // written or published.
        if (!_user.Can(UserPermissions.CanSetStatusManually, _securityConfig))
        {
            await Send.ForbiddenAsync(ct);
            return;
        }

        // TmType.Status limits the parse to status addresses; ThrowError ends the request, so addr
        // is used only after a successful parse.
        if (!TmAddr.TryParse(request.Status, out var addr, TmType.Status))
        {
            // валидатор не может проверить это
            ThrowError(r => r.Status, L.ValidationError_InvalidTmAddrNoDetails);
        }

        var tag = new TmStatus(addr);

        // This runs first so that tag.Name, CaptionOn and CaptionOff hold loaded data when the
        // message below reads them.
        await _infr.OikDataApi.UpdateTagPropertiesAndClassData(tag);
        await _infr.OikDataApi.SetStatusBackdateManually(tag, request.Value!.Value, request.Time!.Value);
        // A Value above zero selects CaptionOn, so 1 shows CaptionOn and 0 shows CaptionOff; Time
        // is passed through unchanged.
        await _mqService.Publish(MqttKnownTopic.TagSetBackdate, new MqttTmTagSetBackdate
        {
            TagFullTma = tag.TmAddr.ToFullTma(),
            TagName = tag.Name,
            ValueToDisplay = request.Value!.Value > 0 ? tag.CaptionOn : tag.CaptionOff,
            Time = request.Time!.Value,
        });
    }

    public class RequestValidator : Validator<SetStatusBackdateManuallyRequest>
    {
        public RequestValidator()
        {
            RuleFor(q => q.Status).NotNull()
                .NotEmpty();
            // NotNull here backs the request.Value!.Value dereference in the handler, and the
            // inclusive range admits only 0 and 1.
            RuleFor(q => q.Value).NotNull()
                .InclusiveBetween(0, 1);
            RuleFor(q => q.Time).NotNull()
                .NotEmpty();
        }
    }
}
