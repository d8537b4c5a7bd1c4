/*
 * Returns current data for the status, analog and accumulator tags named in the request. Each list
 * is parsed by TmTagsUtil, and any bad address ends the request with a validation error naming
 * that address. Properties, class data and values are then loaded concurrently into the same tag
 * objects, which are finally mapped to DTOs.
 */
using FastEndpoints;
using FluentValidation;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Resources;
using Belbeno.Oik.Web.Shared.EndpointModels.Tm;
using Belbeno.Oik.Web.Util;
using Mapster;

namespace Belbeno.Oik.Web.Endpoints.Tm;

public class TmEndpoint : OikEndpoint<TmRequest, TmResponse>
{
	private readonly IUserInfrastructure _infr;

	public TmEndpoint(IUserInfrastructure infr)
	{
		_infr = infr;
	}

	public override void Configure()
	{
		Configure(new TmData());
	}

	public override async Task HandleAsync(TmRequest request, CancellationToken ct)
	{
		// The out address is the entry that failed to parse and goes into the message; ThrowError
		// throws, so later steps see only fully parsed lists.
		if (!TmTagsUtil.TryParseTmStatusList(request.Statuses, out var tmStatuses, out var tmStatusAddr))
		{
			ThrowError(r => r.Statuses, string.Format(L.ValidationError_InvalidTmAddr, tmStatusAddr));
		}

		if (!TmTagsUtil.TryParseTmAnalogList(request.Analogs, out var tmAnalogs, out var tmAnalogAddr))
		{
			ThrowError(r => r.Analogs, string.Format(L.ValidationError_InvalidTmAddr, tmAnalogAddr));
		}

		if (!TmTagsUtil.TryParseTmAccumList(request.Accums, out var tmAccums, out var tmAccumAddr))
		{
			ThrowError(r => r.Accums, string.Format(L.ValidationError_InvalidTmAddr, tmAccumAddr));
		}

		// All six calls run at once and fill the same objects. Each dictionary keys tags by their
		// ToTma form, so the same address listed twice makes ToDictionary throw.
		await Task.WhenAll(
			_infr.OikDataApi.UpdateStatusesPropertiesAndClassData(tmStatuses.ToDictionary(t => t.TmAddr.ToTma())),
			_infr.OikDataApi.UpdateStatuses(tmStatuses),
			_infr.OikDataApi.UpdateAnalogsPropertiesAndClassData(tmAnalogs.ToDictionary(t => t.TmAddr.ToTma())),
			_infr.OikDataApi.UpdateAnalogs(tmAnalogs),
			_infr.OikDataApi.UpdateAccumsPropertiesAndClassData(tmAccums.ToDictionary(t => t.TmAddr.ToTma())),
			_infr.OikDataApi.UpdateAccums(tmAccums)
		);

		Response.Statuses.AddRange(tmStatuses.Adapt<List<TmStatusDto>>());
		Response.Analogs.AddRange(tmAnalogs.Adapt<List<TmAnalogDto>>());
		Response.Accums.AddRange(tmAccums.Adapt<List<TmAccumDto>>());
	}

	public class RequestValidator : Validator<TmRequest>
	{
		public RequestValidator()
		{
			// A single rule on the whole request: it passes if any of the three lists is
			// non-empty.
			RuleFor(q => q)
				.Must(q => !string.IsNullOrEmpty(q.Statuses) || !string.IsNullOrEmpty(q.Analogs) || !string.IsNullOrEmpty(q.Accums))
				.WithMessage(_ => L.ValidationError_RequiresAtLeastOneTmTag);
		}
	}
}
