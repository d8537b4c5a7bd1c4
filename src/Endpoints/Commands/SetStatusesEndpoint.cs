/*
 * Sets several status tags in one request by pairing each parsed address with the value at the
 * same index. After the permission check, the whole address list is parsed up front. A single bad
 * entry rejects the request, naming that entry, before any value is written. Each address is then
 * split into index, controller number and controller address and sent in its own awaited SetStatus
 * call, one after another. The nested validator makes sure both lists are present and the same
 * length and that every value is 0 or 1.
 */
using FastEndpoints;
using FluentValidation;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Resources;
using Belbeno.Oik.Web.Shared;
using Belbeno.Oik.Web.Shared.EndpointModels.Commands;
using Belbeno.Oik.Web.Shared.Models;
using Belbeno.Oik.Web.Util;
using Belbeno.Oik.Tm;
using Microsoft.AspNetCore.Authorization;
using Belbeno.Oik.Web.Models;

namespace Belbeno.Oik.Web.Endpoints.Commands;

/// <summary>
/// Bypasses normal logic and directly sets status value manually.
/// </summary>
[Authorize]
public class SetStatusesEndpoint : OikEndpointWithoutResponse<SetStatusesRequest>
{
    private readonly IUserInfrastructure _infr;
    private readonly IUserInfo _user;
    private readonly SecurityConfig _securityConfig;

    public SetStatusesEndpoint(IUserInfrastructure infr, IUserInfo user, SecurityConfig securityConfig)
    {
        _infr = infr;
        _user = user;
        _securityConfig = securityConfig;
    }

    public override void Configure()
    {
        Configure(new SetStatusesData());
    }

    public override async Task HandleAsync(SetStatusesRequest request, CancellationToken ct)
    {
        if (!_user.Can(UserPermissions.CanSetStatusManually, _securityConfig))
        {
            await Send.ForbiddenAsync(ct);
            return;
        }

        // wrongTma is formatted into the error so the caller can see which entry failed to parse.
        if (!TmTagsUtil.TryParseTmStatusList(request.Statuses, out var tmStatuses, out var wrongTma))
        {
            ThrowError(r => r.Statuses, string.Format(L.ValidationError_InvalidTmAddr, wrongTma));
        }

        // Values[i] relies on the validator's count check; for example, Statuses of two tags with
        // Values [1, 0] writes 1 to the first tag and then 0 to the second.
        for (var i = 0; i < tmStatuses.Count; i++)
        {
            var (tmIndex, controllerNumber, controllerAddr) = tmStatuses[i].TmAddr.GetTuple();
            // Calls are awaited one at a time, so if one throws, the tags before it have already
            // been written.
            await _infr.OikDataApi.SetStatus(tmIndex, controllerNumber, controllerAddr, request.Values[i]);
        }
    }

    public class RequestValidator : Validator<SetStatusesRequest>
    {
        public RequestValidator()
        {
            RuleFor(q => q.Statuses).NotNull()
                .NotEmpty();
            RuleFor(q => q.Values).NotNull()
                .NotEmpty();
            // When either list is null this check passes, which leaves the missing list to be
            // reported by its own NotNull rule instead of adding a second error.
            RuleFor(q => q).Must(q => q.Statuses == null || q.Values == null || q.Statuses.Count == q.Values.Count)
                .WithMessage(L.ValidationError_TmAddrValuesCountMismatch);
            // The pattern v is 0 or 1 rejects every other integer, such as 2 or -1.
            RuleFor(q => q).Must(q => q.Values == null || q.Values.All(v => v is 0 or 1))
                .WithMessage(L.ValidationError_InvalidTmStatusValue);
        }
    }
}
