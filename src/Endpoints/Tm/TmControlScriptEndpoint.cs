/*
 * Checks whether the control script for one status tag and command is met. The request's address
 * is parsed as a status address, the status is filled through the data API, and then
 * TmTelecontrolService evaluates the script. The verdict and the condition list are mapped into
 * the response.
 */
using FastEndpoints;
using FluentValidation;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Services;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Resources;
using Belbeno.Oik.Web.Shared.EndpointModels.Tm;
using Belbeno.Oik.Web.Shared.Models;
using Mapster;

namespace Belbeno.Oik.Web.Endpoints.Tm;

public class TmControlScriptEndpoint : OikEndpoint<TmControlScriptRequest, TmControlScriptResponse>
{
	private readonly IUserInfrastructure _infr;

	public TmControlScriptEndpoint(IUserInfrastructure infr)
	{
		_infr = infr;
	}

	public override void Configure()
	{
		Configure(new TmControlScriptData());
	}

	public override async Task HandleAsync(TmControlScriptRequest request, CancellationToken ct)
	{
		var telecontrolService = new TmTelecontrolService(_infr, _infr.OikDataApi);
		if (!TmAddr.TryParse(request.Status, out var tmAddr, TmType.Status))
		{
			// ThrowError throws, so the code below runs only with a parsed tmAddr.
			ThrowError(r => r.Status, L.ValidationError_InvalidTmAddrNoDetails);
		}

		var tmStatus = new TmStatus(tmAddr);
		// The new status starts with only its address, so it is filled here before the script
		// check reads it.
		await _infr.OikDataApi.UpdateStatus(tmStatus);
		var (isScriptMet, conditions) = await telecontrolService.CheckScriptExplicitly(tmStatus, (int)request.Command);
		Response.IsScriptMet = isScriptMet;
		Response.Conditions.AddRange(conditions.Adapt<List<TmControlScriptResponse.Dto>>());
	}

	public class RequestValidator : Validator<TmControlScriptRequest>
	{
		public RequestValidator()
		{
			RuleFor(q => q.Status)
				.NotNull()
				.NotEmpty();
			RuleFor(q => q.Command)
				.NotNull()
				.IsInEnum();
		}
	}
}
