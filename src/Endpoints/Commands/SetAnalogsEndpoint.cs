/*
 * Sets a list of analog telemetry values on behalf of a user who holds the extended-commands
 * permission. The validator first requires non-empty address and value lists of equal length. The
 * handler then parses the addresses and writes each value to the analog at the same position, one
 * awaited call at a time.
 */
using System.Threading;
using System.Threading.Tasks;
using FastEndpoints;
using FluentValidation;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Models;
using Belbeno.Oik.Web.Resources;
using Belbeno.Oik.Web.Shared.EndpointModels.Commands;
using Belbeno.Oik.Web.Shared.Models;
using Belbeno.Oik.Web.Util;
using Microsoft.AspNetCore.Mvc;

namespace Belbeno.Oik.Web.Endpoints.Commands;

public class SetAnalogsEndpoint: OikEndpointWithoutResponse<SetAnalogsRequest>
{
    private readonly IUserInfrastructure _infr;
    private readonly IUserInfo _user;
    private readonly SecurityConfig _securityConfig;
    
    public SetAnalogsEndpoint(IUserInfrastructure infr, IUserInfo user, SecurityConfig securityConfig)
    {
        _infr = infr;
        _user = user;
        _securityConfig = securityConfig;
    }
    
    public override void Configure()
    {
        Configure(new SetAnalogsData());
    }
    
    public override async Task HandleAsync(SetAnalogsRequest request, CancellationToken ct)
    {
        // The permission check comes before any parsing, so an unauthorised caller gets 403
        // whether or not the addresses are valid.
        if (!_user.Can(UserPermissions.TmCommandsExtended, _securityConfig))
        {
            await Send.ForbiddenAsync(ct);
            return;
        }


        // ThrowError throws and ends the request, so the loop below never runs on a list that
        // failed to parse.
        if (!TmTagsUtil.TryParseTmAnalogList(request.Analogs, out var tmAnalogs, out string invalidTmAddr))
        {
            ThrowError(r => r.Analogs, string.Format(L.ValidationError_InvalidTmAddr, invalidTmAddr));
        }

        // Values are matched to addresses by index, which relies on the validator's equal-count
        // rule. For example, three addresses and three values give three SetAnalog calls in order.
        // Because each call is awaited in turn, an exception stops the remaining writes.
        for (int i = 0; i < tmAnalogs.Count; i++)
        {
            var (tmIndex, controllerNumber, controllerAddr) = tmAnalogs[i].TmAddr.GetTuple();
            await _infr.OikDataApi.SetAnalog(tmIndex, controllerNumber, controllerAddr, request.Values[i], 
                Belbeno.Oik.Tm.Interfaces.PreferApi.OwnOrDataApi);
        }
    }
    
    public class RequestValidator : Validator<SetAnalogsRequest>
    {
        public RequestValidator()
        {
            RuleFor(q => q.Analogs)
                .NotNull().NotEmpty();

            RuleFor(q => q.Values)
                .NotNull().NotEmpty();
            
            // Skipped when a list is null, leaving that case to the NotNull rules above.
            RuleFor(q => q)
                .Must(q => q.Analogs == null || q.Values == null || q.Analogs.Count == q.Values.Count)
                .WithMessage(L.ValidationError_TmAddrValuesCountMismatch);
        }
    }
}
