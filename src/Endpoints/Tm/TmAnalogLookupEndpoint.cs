/*
 * Answers an analog lookup by building a TmAnalogFilter from the query, passing it to the data
 * API's LookupAnalogs and mapping at most Limit matches into the response, while TotalCount keeps
 * the full match count. A null result from the API becomes a 500 error with a localized message
 * instead of an empty list.
 */
using FastEndpoints;
using FluentValidation;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Resources;
using Belbeno.Oik.Web.Shared.EndpointModels.Tm;
using Belbeno.Oik.Tm.Utils;
using Mapster;

namespace Belbeno.Oik.Web.Endpoints.Tm;

public class TmAnalogLookupEndpoint : OikEndpoint<TmAnalogLookupRequest, TmAnalogLookupResponse>
{
	/// <summary>
	/// Cap on mapped items; with 2500 matches TotalCount is 2500 but only the first 1000 analogs
	/// are returned.
	/// </summary>
	private const int Limit = 1000;

	private readonly IUserInfrastructure _infr;

	public TmAnalogLookupEndpoint(IUserInfrastructure infr)
	{
		_infr = infr;
	}

	public override void Configure()
	{
		Configure(new TmAnalogLookupData());
	}

	public override async Task HandleAsync(TmAnalogLookupRequest request, CancellationToken ct)
	{
		var tmAnalogFilter = TmAnalogFilter.Create();
		if (!request.ClassIds.IsNullOrEmpty())
		{
			tmAnalogFilter.AddClassIdList(request.ClassIds.Split(',').Select(int.Parse));
		}

		// A missing Flags value becomes 0, so no flag bits are set on the filter.
		tmAnalogFilter.Flags = (TmFlags)(request.Flags ?? 0);
		tmAnalogFilter.AddChangeTime((TmTagFilterTimeOption?)request.ChangeTimeOption, request.ChangeTimeMinutes);
		tmAnalogFilter.AddUpdateTime((TmTagFilterTimeOption?)request.UpdateTimeOption, request.UpdateTimeMinutes);

		var tmAnalogs = await _infr.OikDataApi.LookupAnalogs(tmAnalogFilter);
		if (tmAnalogs == null)
		{
			AddError(L.TmError_AnalogsListLoadFailed);
			await Send.ErrorsAsync(StatusCodes.Status500InternalServerError, ct);
			return;
		}

		Response.TotalCount = tmAnalogs.Count;
		Response.Analogs.AddRange(tmAnalogs.Take(Limit).Adapt<List<TmAnalogFullDto>>());
	}
}
