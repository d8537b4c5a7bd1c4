/*
 * Sets, turns off or clears the normal state of a single telemetry status signal, for users
 * holding the internal-commands permission. The address is parsed as a status address. After the
 * write, the handler reads the normal state back and compares it with the requested value. A
 * mismatch produces a 409 response, even though the write call itself did not fail.
 */
using System.Threading;
using System.Threading.Tasks;
using FastEndpoints;
using FluentValidation;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Models;
using Belbeno.Oik.Web.Resources;
using Belbeno.Oik.Web.Shared.EndpointModels.Commands;
using Belbeno.Oik.Web.Shared.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Belbeno.Oik.Web.Endpoints.Commands;

public class SetNormalStatusEndpoint : OikEndpointWithoutResponse<SetNormalStatusRequest>
{
    private readonly IUserInfrastructure _infr;
    private readonly IUserInfo           _user;
    private readonly SecurityConfig      _securityConfig;

    public SetNormalStatusEndpoint(IUserInfrastructure infr, IUserInfo user, SecurityConfig securityConfig)
    {
        _infr = infr;
        _user = user;
        _securityConfig = securityConfig;
    }

    public override void Configure()
    {
        Configure(new SetNormalStatusData());
    }

    public override async Task HandleAsync(SetNormalStatusRequest request, CancellationToken ct)
    {
        if (!_user.Can(UserPermissions.TmCommandsInternal, _securityConfig))
        {
            await Send.ForbiddenAsync(ct);
            return;
        }
        
        // ThrowError throws and ends the request, so an invalid address never reaches the TmStatus
        // constructor.
        if (!Belbeno.Oik.Tm.Interfaces.TmAddr.TryParse(request.Status, out var status, Belbeno.Oik.Tm.Interfaces.TmType.Status))
        {
            ThrowError(r => r.Status, L.ValidationError_InvalidTmAddrNoDetails);
        }
        
        
        var tmStatus = new Belbeno.Oik.Tm.Interfaces.TmStatus(status);

        // There is no default branch. Any value other than these three cases skips the write but
        // still goes through the read-back comparison.
        switch (request.NormalStatus)
        {
            case TmCommandNormalStatus.TurnOn:
                await _infr.OikDataApi.SetStatusNormalOn(tmStatus, Belbeno.Oik.Tm.Interfaces.PreferApi.OwnOrDataApi);
                break;
            
            case TmCommandNormalStatus.TurnOff:
                await _infr.OikDataApi.SetStatusNormalOff(tmStatus, Belbeno.Oik.Tm.Interfaces.PreferApi.OwnOrDataApi);
                break;
            
            case TmCommandNormalStatus.Clear:
                await _infr.OikDataApi.ClearStatusNormal(tmStatus, Belbeno.Oik.Tm.Interfaces.PreferApi.OwnOrDataApi);
                break;
        }

        // The read-back confirms that the change took effect. It compares the returned integer
        // with the numeric value of the requested enum member, so the check depends on those enum
        // values matching the state codes that GetStatusNormal returns.
        var state = await _infr.OikDataApi.GetStatusNormal(tmStatus, Belbeno.Oik.Tm.Interfaces.PreferApi.OwnOrDataApi);

        if (state != (int) request.NormalStatus)
        {
            await Send.ErrorsAsync(StatusCodes.Status409Conflict, ct);
        }
    }

    public class RequestValidator : Validator<SetNormalStatusRequest>
    {
        public RequestValidator()
        {
            RuleFor(q => q.Status)
                .NotNull()
                .NotEmpty();
            
            // IsInEnum rejects numeric values that are not defined members of the enum before the
            // handler runs.
            RuleFor(q => q.NormalStatus)
                .NotNull()
                .IsInEnum()
                ;

        }
    }
}
