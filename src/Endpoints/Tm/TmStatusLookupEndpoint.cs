/*
 * Builds a status filter from the request, runs one lookup through the data API, and returns at
 * most Limit matches along with the full match count. The filter covers S2 status, class ids,
 * flags, and change and update time windows. Each match becomes a full DTO, whose caption lists
 * are filled only when the status has a class. The validator makes sure every ClassIds item is an
 * integer, so the handler's int.Parse cannot throw. A null lookup result is answered with HTTP 500
 * and a localized error.
 */
using FastEndpoints;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Utils;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Resources;
using Belbeno.Oik.Web.Shared;
using Belbeno.Oik.Web.Shared.EndpointModels;
using Belbeno.Oik.Web.Shared.EndpointModels.Tm;
using Mapster;

namespace Belbeno.Oik.Web.Endpoints.Tm;

/// <summary>Возвращает список телесигналов, удовлетворяющих заданным условиям</summary>
public class TmStatusLookupEndpoint : OikEndpoint<TmStatusLookupRequest, TmStatusLookupResponse>
{
    /// <summary>
    /// Caps only the returned list. With 2500 matches, TotalCount is 2500 and Statuses holds the
    /// first 1000.
    /// </summary>
    private const int Limit = 1000;

    private readonly IUserInfrastructure _infr;

    public TmStatusLookupEndpoint(IUserInfrastructure infr) =>
        _infr = infr;

    public override void Configure()
    {
        Configure(new TmStatusLookupData());
    }

    public override async Task HandleAsync(TmStatusLookupRequest request, CancellationToken ct)
    {
        var filter = TmStatusFilter.Create();

        filter.AddS2Status(request.S2Status);

        if (!request.ClassIds.IsNullOrEmpty())
        {
            // ClassIds is a comma-separated list such as "3,7,12"; the validator has rejected any
            // non-integer item.
            filter.AddClassIdList(request.ClassIds.Split(',').Select(int.Parse));
        }

        // A missing Flags value becomes TmFlags.None rather than null. The casts turn the
        // request's raw numbers into the filter enums.
        filter.Flags = (TmFlags?) request.Flags ?? TmFlags.None;
        // Each time window passes its option and minute count together, and either may be null.
        filter.AddChangeTime((TmTagFilterTimeOption?) request.ChangeTimeOption, request.ChangeTimeMinutes);
        filter.AddUpdateTime((TmTagFilterTimeOption?) request.UpdateTimeOption, request.UpdateTimeMinutes);

        var statuses = await _infr.OikDataApi.LookupStatuses(filter);

        if (statuses is null)
        {
            AddError(L.TmError_StatusesListLoadFailed);
            await Send.ErrorsAsync(500, ct);
            return;
        }

        // The count is taken before Take, so it reflects every match, not the truncated page.
        Response.TotalCount = statuses.Count;
        Response.Statuses.AddRange(statuses.Take(Limit).Select(TmStatusToFullDto));
    }

    private static TmStatusFullDto TmStatusToFullDto(TmStatus tmStatus)
    {
        var dto = tmStatus.Adapt<TmStatusFullDto>();
        // A ClassId of 0 or less keeps only the fields Mapster mapped, and the caption lists are
        // not set here.
        if (tmStatus.ClassId < 1)
        {
            return dto;
        }

        // Position carries meaning: index 0 is off, 1 is on, 2 is break and 3 is malfunction.
        dto.Captions = new List<string>
        {
            tmStatus.CaptionOff, tmStatus.CaptionOn, tmStatus.CaptionBreak, tmStatus.CaptionMalfunction
        };

        dto.CommandCaptions = new List<string>
        {
            tmStatus.CaptionCommandOff, tmStatus.CaptionCommandOn
        };

        // A flag list is added when any of its three strings is non-empty. Its order is name, off
        // caption, on caption, and missing members stay in place. For example, only an on caption
        // "On" with null name and off caption gives [null, null, "On"].
        if (!string.IsNullOrEmpty(tmStatus.Flag1Name) ||
            !string.IsNullOrEmpty(tmStatus.CaptionFlag1Off) ||
            !string.IsNullOrEmpty(tmStatus.CaptionFlag1On))
        {
            dto.Flag1 = new List<string>
            {
                tmStatus.Flag1Name, tmStatus.CaptionFlag1Off, tmStatus.CaptionFlag1On
            };
        }

        if (!string.IsNullOrEmpty(tmStatus.Flag2Name) ||
            !string.IsNullOrEmpty(tmStatus.CaptionFlag2Off) ||
            !string.IsNullOrEmpty(tmStatus.CaptionFlag2On))
        {
            dto.Flag2 = new List<string>
            {
                tmStatus.Flag2Name, tmStatus.CaptionFlag2Off, tmStatus.CaptionFlag2On
            };
        }

        if (!string.IsNullOrEmpty(tmStatus.Flag3Name) ||
            !string.IsNullOrEmpty(tmStatus.CaptionFlag3Off) ||
            !string.IsNullOrEmpty(tmStatus.CaptionFlag3On))
        {
            dto.Flag3 = new List<string>
            {
                tmStatus.Flag3Name, tmStatus.CaptionFlag3Off, tmStatus.CaptionFlag3On
            };
        }

        if (!string.IsNullOrEmpty(tmStatus.Flag4Name) ||
            !string.IsNullOrEmpty(tmStatus.CaptionFlag4Off) ||
            !string.IsNullOrEmpty(tmStatus.CaptionFlag4On))
        {
            dto.Flag4 = new List<string>
            {
                tmStatus.Flag4Name, tmStatus.CaptionFlag4Off, tmStatus.CaptionFlag4On
            };
        }

        return dto;
    }

    public class RequestValidator : Validator<TmStatusLookupRequest>
    {
        public RequestValidator()
        {
            // Null or empty passes. Otherwise every comma-separated piece must parse as an int, so
            // "3,7" passes but "3,,7" or "3,a" fails.
            RuleFor(q => q.ClassIds)
                .Must(ids => ids.IsNullOrEmpty() || ids.Split(',').All(id => int.TryParse(id, out _)));
        }
    }
}
