/*
 * Returns descriptive info (properties and class data, not current values) for the requested
 * status, analog and accumulator tags. Parsing and errors follow the same pattern as the values
 * endpoint, after which only the three properties calls run concurrently. Analogs and accumulators
 * map straight through Mapster, while statuses go through TmStatusToInfoDto, which groups caption
 * fields into positional lists.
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

public class TmInfoEndpoint : OikEndpoint<TmInfoRequest, TmInfoResponse>
{
	private readonly IUserInfrastructure _infr;

	public TmInfoEndpoint(IUserInfrastructure infr)
	{
		_infr = infr;
	}

	public override void Configure()
	{
		Configure(new TmInfoData());
	}

	public override async Task HandleAsync(TmInfoRequest request, CancellationToken ct)
	{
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

		// No UpdateStatuses, UpdateAnalogs or UpdateAccums call runs here, so the DTOs carry only
		// what the properties and class data calls fill.
		await Task.WhenAll(
			_infr.OikDataApi.UpdateStatusesPropertiesAndClassData(tmStatuses.ToDictionary(t => t.TmAddr.ToTma())),
			_infr.OikDataApi.UpdateAnalogsPropertiesAndClassData(tmAnalogs.ToDictionary(t => t.TmAddr.ToTma())),
			_infr.OikDataApi.UpdateAccumsPropertiesAndClassData(tmAccums.ToDictionary(t => t.TmAddr.ToTma()))
		);

		Response.Statuses.AddRange(tmStatuses.Select(TmStatusToInfoDto));
		Response.Analogs.AddRange(tmAnalogs.Adapt<List<TmAnalogInfoDto>>());
		Response.Accums.AddRange(tmAccums.Adapt<List<TmAccumInfoDto>>());
	}

	/// <summary>
	/// Caption lists are added only for statuses with a class, and their item positions carry the
	/// meaning, so their order must be kept.
	/// </summary>
	private static TmStatusInfoDto TmStatusToInfoDto(TmStatus tmStatus)
	{
		var tmStatusDto = tmStatus.Adapt<TmStatusInfoDto>();
		// A ClassId of 0 or below returns the DTO as Mapster produced it, with no caption lists
		// set here.
		if (tmStatus.ClassId < 1)
		{
			return tmStatusDto;
		}

		// Fixed order: 0 off, 1 on, 2 break, 3 malfunction; null captions keep their slot so
		// indexes don't shift.
		tmStatusDto.Captions = new List<string?>
		{
			tmStatus.CaptionOff,
			tmStatus.CaptionOn,
			tmStatus.CaptionBreak,
			tmStatus.CaptionMalfunction
		};
		tmStatusDto.CommandCaptions = new List<string?>()
		{
			tmStatus.CaptionCommandOff,
			tmStatus.CaptionCommandOn,
		};
		// A flag list is set only if at least one of its three strings is non-empty, in the order
		// name, off caption, on caption. For example, with only CaptionFlag1On set, Flag1 still
		// has three items, the first two being the unset values.
		if (!string.IsNullOrEmpty(tmStatus.Flag1Name) || !string.IsNullOrEmpty(tmStatus.CaptionFlag1Off) || !string.IsNullOrEmpty(tmStatus.CaptionFlag1On))
		{
			tmStatusDto.Flag1 = new List<string?>
			{
				tmStatus.Flag1Name,
				tmStatus.CaptionFlag1Off,
				tmStatus.CaptionFlag1On,
			};
		}
		if (!string.IsNullOrEmpty(tmStatus.Flag2Name) || !string.IsNullOrEmpty(tmStatus.CaptionFlag2Off) || !string.IsNullOrEmpty(tmStatus.CaptionFlag2On))
		{
			tmStatusDto.Flag2 = new List<string?>
			{
				tmStatus.Flag2Name,
				tmStatus.CaptionFlag2Off,
				tmStatus.CaptionFlag2On,
			};
		}
		if (!string.IsNullOrEmpty(tmStatus.Flag3Name) || !string.IsNullOrEmpty(tmStatus.CaptionFlag3Off) || !string.IsNullOrEmpty(tmStatus.CaptionFlag3On))
		{
			tmStatusDto.Flag3 = new List<string?>
			{
				tmStatus.Flag3Name,
				tmStatus.CaptionFlag3Off,
				tmStatus.CaptionFlag3On,
			};
        }
		if (!string.IsNullOrEmpty(tmStatus.Flag4Name) || !string.IsNullOrEmpty(tmStatus.CaptionFlag4Off) || !string.IsNullOrEmpty(tmStatus.CaptionFlag4On))
		{
			tmStatusDto.Flag4 = new List<string?>
			{
				tmStatus.Flag4Name,
				tmStatus.CaptionFlag4Off,
				tmStatus.CaptionFlag4On,
			};
		}

		return tmStatusDto;
	}

	public class RequestValidator : Validator<TmInfoRequest>
	{
		public RequestValidator()
		{
			// At least one of the three lists must be non-empty, checked on the whole request.
			RuleFor(q => q)
				.Must(q => !string.IsNullOrEmpty(q.Statuses) || !string.IsNullOrEmpty(q.Analogs) || !string.IsNullOrEmpty(q.Accums))
				.WithMessage(_ => L.ValidationError_RequiresAtLeastOneTmTag);
		}
	}
}
