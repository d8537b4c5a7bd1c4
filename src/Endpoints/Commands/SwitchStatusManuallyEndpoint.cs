/*
 * Triggers a manual switch of a single status tag, optionally blocking it manually as well. It
 * uses the same CanSetStatusManually permission as the other manual status endpoints. It then
 * parses the address and passes a TmStatus built from it to SwitchStatusManually. Unlike the
 * backdate endpoint, it loads no tag data before the call and publishes nothing afterwards.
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
using Belbeno.Oik.Tm.Services;
using Microsoft.AspNetCore.Authorization;
using Belbeno.Oik.Web.Models;

namespace Belbeno.Oik.Web.Endpoints.Commands;

/// <summary>
/// Bypasses normal logic and directly triggers status switching manually.
/// </summary>
[Authorize]
public class SwitchStatusManuallyEndpoint : OikEndpointWithoutResponse<SwitchStatusManuallyRequest>
{
    private readonly IUserInfrastructure _infr;
    private readonly IUserInfo _user;
    private readonly SecurityConfig _securityConfig;

    public SwitchStatusManuallyEndpoint(IUserInfrastructure infr, IUserInfo user, SecurityConfig securityConfig)
    {
        _infr = infr;
        _user = user;
        _securityConfig = securityConfig;
    }

    public override void Configure()
    {
        Configure(new SwitchStatusManuallyData());
    }

    public override async Task HandleAsync(SwitchStatusManuallyRequest request, CancellationToken ct)
    {
        // Without CanSetStatusManually the request ends with 403 and no switch happens.
        if (!_user.Can(UserPermissions.CanSetStatusManually, _securityConfig))
        {
            await Send.ForbiddenAsync(ct);
            return;
        }

        // ThrowError ends the request when the parse fails, so addr is valid on every path below.
        if (!TmAddr.TryParse(request.Status, out var addr, TmType.Status))
        {
            // валидатор не может проверить это
            ThrowError(r => r.Status, L.ValidationError_InvalidTmAddrNoDetails);
        }

        var tag = new TmStatus(addr);

        // The tag carries only its parsed address; AlsoBlockManually is forwarded as received.
        await _infr.OikDataApi.SwitchStatusManually(tag, request.AlsoBlockManually);
    }

    public class RequestValidator : Validator<SwitchStatusManuallyRequest>
    {
        public RequestValidator()
        {
            // Only Status has rules; AlsoBlockManually goes to the handler without checks.
            RuleFor(q => q.Status).NotNull()
                .NotEmpty();
        }
    }
}
