/*
 * Executes a telecontrol command on a status tag by running checks in a fixed order before acting.
 * Either the Telecontrol or the CanOverrideTelecontrol permission grants access, and the override
 * permission also lets execution continue when script conditions are not met. Inside the try
 * block, the tag's status is refreshed, the telecontrol service validates the tag, the script
 * conditions are checked, and the command is executed. Every exception raised in that block, from
 * the service or from the handler's own throws, becomes a 409 carrying its message. A required
 * password is answered with 428.
 */
using FastEndpoints;
using FluentValidation;
using FluentValidation.Results;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Resources;
using Belbeno.Oik.Web.Shared;
using Belbeno.Oik.Web.Shared.EndpointModels.Commands;
using Belbeno.Oik.Web.Shared.Models;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm;
using Belbeno.Oik.Tm.Services;
using Belbeno.Oik.Tm.Utils;
using Microsoft.AspNetCore.Authorization;
using Belbeno.Oik.Web.Models;

namespace Belbeno.Oik.Web.Endpoints.Commands;

[Authorize]
public class TelecontrolEndpoint : OikEndpointWithoutResponse<TelecontrolRequest>
{
    private readonly IUserInfrastructure _infr;
    private readonly IUserInfo _user;
    private readonly SecurityConfig _securityConfig;

    public TelecontrolEndpoint(IUserInfrastructure infr, IUserInfo user, SecurityConfig securityConfig)
    {
        _infr = infr;
        _user = user;
        _securityConfig = securityConfig;
    }

    public override void Configure()
    {
        Configure(new TelecontrolData());
    }

    public override async Task HandleAsync(TelecontrolRequest request, CancellationToken ct)
    {
        // Evaluated once and used twice: once to grant access and once to bypass failed script
        // conditions.
        var canOverride = _user.Can(UserPermissions.CanOverrideTelecontrol, _securityConfig);
        if (!_user.Can(UserPermissions.Telecontrol, _securityConfig) && !canOverride)
        {
            await Send.ForbiddenAsync(ct);
            return;
        }

        if (!TmAddr.TryParse(request.Status, out var addr, TmType.Status))
        {
            // валидатор не может проверить это
            ThrowError(r => r.Status, L.ValidationError_InvalidTmAddrNoDetails);
        }

        var tag = new TmStatus(addr);
        var telecontrolService = new TmTelecontrolService(_infr, _infr.OikDataApi);
        try
        {
            // The status is refreshed before Validate so that validation and the condition checks
            // work on the tag as just loaded.
            await _infr.OikDataApi.UpdateStatus(tag);

            var telecontrolValidationResult = telecontrolService.Validate(tag);
            // The three listed results abort with their own messages; any other result falls
            // through to the condition check.
            switch (telecontrolValidationResult)
            {
                case TmTelecontrolValidationResult.HasNoTelecontrol:
                    throw new Exception(L.TelecontrolError_TmStatusHasNoTelecontrol);
                case TmTelecontrolValidationResult.UserHasNoAccess:
                    throw new Exception(L.TelecontrolError_Forbidden);
                case TmTelecontrolValidationResult.IsUnreliable:
                    throw new Exception(L.TelecontrolError_StatusIsUnreliable);
            }

            // The command enum is passed as its integer value, which the validator has already
            // limited to defined members.
            var (canExecute, conditions) = await telecontrolService.CheckScriptExplicitly(tag, (int)request.Command);
            if (!canExecute && !canOverride)
            {
                // If two conditions come back with only the first met, the message is the prefix,
                // a colon, then "✓ text" and "✘ text" on separate lines; when conditions is null,
                // only the prefix and colon remain.
                var message = L.TelecontrolError_RestrictedByConditions + ":";
                conditions?.ForEach(c =>
                {
                    message += "\n" + (c.IsConditionMet ? "✓" : "✘") + " " + c.Text;
                });

                throw new Exception(message);
            }

            // OverrideControlScript is forwarded to the execution together with the command.
            var result = await telecontrolService.ExecuteExplicitly(tag, (int)request.Command, request.OverrideControlScript);
            if (result == TmTelecontrolResult.PasswordRequired)
            {
                // This path returns without throwing, so the catch below cannot turn the 428 into
                // a 409.
                AddError(L.TelecontrolError_PasswordRequired);
                await Send.ErrorsAsync(428, ct);
                return;
            }

            if (result != TmTelecontrolResult.Success)
            {
                // GetDescription supplies the readable reason for any result other than Success.
                throw new Exception(string.Format(L.TelecontrolError_ExecutionFailureReason, result.GetDescription()));
            }
        }
        catch (Exception ex)
        {
            // Each failure in the try block reaches the client as a single error message with
            // status 409.
            AddError(ex.Message);
            await Send.ErrorsAsync(409, ct);
            return;
        }
    }

    public class RequestValidator : Validator<TelecontrolRequest>
    {
        public RequestValidator()
        {
            RuleFor(q => q.Status).NotNull()
                .NotEmpty();

            // IsInEnum rejects numeric commands that are not defined in the enum, before the
            // handler casts them to int.
            RuleFor(q => q.Command).NotNull().IsInEnum();
        }
    }
}
