/*
 * Handles a request to teleregulate an analog point. It checks the user's permissions, parses the
 * address, loads the analog's properties and current value, and validates the analog. It then
 * checks the analog's control-script conditions and runs the requested regulation command.
 * Refusals and failures inside the try block are raised as exceptions and sent as a 409 carrying
 * the exception message, except a missing or incorrect password, which is sent as 428. The nested
 * validator requires Code or Value only for the command that uses it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using FastEndpoints;
using FluentValidation;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Services;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Models;
using Belbeno.Oik.Web.Resources;
using Belbeno.Oik.Web.Shared.EndpointModels.Commands;
using Belbeno.Oik.Web.Shared.Models;
using Belbeno.Oik.Tm.Utils;

namespace Belbeno.Oik.Web.Endpoints.Commands
{
    public class TeleregulateEndpoint : OikEndpointWithoutResponse<TeleregulateRequest>
    {
        private readonly IUserInfrastructure _infr;
        private readonly IUserInfo _user;
        private readonly SecurityConfig _securityConfig;

        public TeleregulateEndpoint(IUserInfrastructure infr,
                                    IUserInfo user,
                                    SecurityConfig securityConfig)
        {
            _infr = infr;
            _user = user;
            _securityConfig = securityConfig;
        }

        public override void Configure()
        {
            Configure(new TeleregulateData());
        }

        public override async Task HandleAsync(TeleregulateRequest request, CancellationToken ct)
        {
            // The override permission alone is enough to pass the access check, and later it also
            // lets an unmet control script be ignored.
            bool canOverride = _user.Can(UserPermissions.TeleregulateWithoutConditions, _securityConfig);
            if (!_user.Can(UserPermissions.Teleregulation, _securityConfig) && !canOverride)
            {
                // The return stops handling once the 403 has been sent.
                await Send.ForbiddenAsync(ct); return;
            }

            if (!TmAddr.TryParse(request.Analog, out var addr, TmType.Analog))
            {
                // ThrowError sits outside the try block, so an unparsable address is not caught
                // below and turned into a 409.
                ThrowError(r => r.Analog, L.ValidationError_InvalidTmAddrNoDetails);
            }

            var analog = new TmAnalog(addr);
            var telecontrolService = new TmTelecontrolService(_infr, _infr.OikDataApi);
            try
            {
                // The analog is built from the address only, so both updates fill it from the data
                // API before Validate and CheckScript read it.
                await _infr.OikDataApi.UpdateTagPropertiesAndClassData(analog);
                await _infr.OikDataApi.UpdateAnalog(analog);

                var validationResult = telecontrolService.Validate(analog);
                // Any result not listed here falls through, and processing continues.
                switch (validationResult)
                {
                    case TmTeleregulateValidationResult.HasNoTeleregulation:
                        throw new Exception(L.TeleregulationError_TmAnalogHasNoTeleregulation);
                    case TmTeleregulateValidationResult.Forbidden:
                        throw new Exception(L.TeleregulationError_Forbidden);
                    case TmTeleregulateValidationResult.Unreliable:
                        throw new Exception(L.TeleregulationError_AnalogIsUnreliable);
                }

                // When the script is unmet, each returned condition is appended as a mark plus its
                // text, e.g. one met and one unmet condition give "…:\n✓ A\n✘ B". A null list
                // leaves only the header.
                var (isScriptMet, conditions) = await telecontrolService.CheckScript(analog);
                if (!isScriptMet && !canOverride)
                {
                    string message = L.TeleregulationError_RestrictedByConditions + ":";
                    conditions?.ForEach(c =>
                    {
                        message += "\n" + (c.IsConditionMet ? "✓" : "✘") + " " + c.Text;
                    });
                    throw new Exception(message);
                }

                // The result stays null for an unmatched command, or when ToCode or ToValue
                // arrives without its number, and is then reported as an unknown command.
                TmTelecontrolResult? result = null;
                switch (request.Command)
                {
                    case TmRegulateCommand.StepUp:
                        result = await telecontrolService.TeleregulateByStepUp(analog, request.OverrideControlScript);
                        break;
                    case TmRegulateCommand.StepDown:
                        result = await telecontrolService.TeleregulateByStepDown(analog, request.OverrideControlScript);
                        break;
                    case TmRegulateCommand.ToCode:
                        if (request.Code != null)
                            result = await telecontrolService.TeleregulateByCode(analog, request.Code.Value, request.OverrideControlScript);
                        break;
                    case TmRegulateCommand.ToValue:
                        if (request.Value != null)
                            result = await telecontrolService.TeleregulateByValue(analog, request.Value.Value, request.OverrideControlScript);
                        break;
                }
                if (result == null)
                    throw new Exception(L.TeleregulationError_UnknownCommand);
                // A missing or incorrect password is answered with status 428 instead of going
                // through the catch, which would send 409.
                if (result == TmTelecontrolResult.RequiredPasswordIsNotFoundOrIncorrect)
                {
                    AddError(L.TeleregulationError_PasswordRequired);
                    await Send.ErrorsAsync(428, ct); return;
                }
                // Any other non-success result becomes a 409 that names the result's description.
                if (result != TmTelecontrolResult.Success)
                    throw new Exception(string.Format(L.TeleregulationError_ExecutionFailureReason, result.Value.GetDescription()));
            }
            catch (Exception ex)
            {
                AddError(ex.Message);
                await Send.ErrorsAsync(409, ct); return;
            }
        }

        public class RequestValidator : Validator<TeleregulateRequest>
        {
            public RequestValidator()
            {
                RuleFor(q => q.Analog).NotNull().NotEmpty();
                RuleFor(q => q.Command).NotNull().IsInEnum();
                // Code and Value are each required only for the command that uses them.
                When(q => q.Command == TmRegulateCommand.ToCode, () => { RuleFor(q => q.Code).NotNull(); });
                When(q => q.Command == TmRegulateCommand.ToValue, () => { RuleFor(q => q.Value).NotNull(); });
            }
        }
    }
}
