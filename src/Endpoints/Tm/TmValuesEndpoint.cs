/*
 * Serves current telemetry values for three tag-list strings: statuses, analogs and accumulators.
 * The nested validator first requires at least one of the three strings to be non-empty. The
 * handler then parses each list and stops with a field-specific error naming the rejected tag. It
 * passes all three parsed lists to the data API's update calls at once and maps the same lists
 * into the response DTO lists.
 */
using FastEndpoints;
using FluentValidation;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Resources;
using Belbeno.Oik.Web.Shared.EndpointModels;
using Belbeno.Oik.Web.Shared.EndpointModels.Tm;
using Belbeno.Oik.Web.Shared.EndpointModels.TmTree;
using Belbeno.Oik.Web.Util;
using Mapster;

namespace Belbeno.Oik.Web.Endpoints.Tm;

/// <summary>
/// Get values of telemetry
/// </summary>
public class TmValuesEndpoint : OikEndpoint<TmValuesRequest, TmValuesResponse>
{
    private readonly IUserInfrastructure _infr;

    public TmValuesEndpoint(IUserInfrastructure infr)
    {
        _infr = infr;
    }

    public override void Configure()
    {
        Configure(new TmValuesData());
    }

    public override async Task HandleAsync(TmValuesRequest request, CancellationToken ct)
    {
        // ThrowError ends the request at once, so a later list is parsed only after the earlier
        // ones succeed, and the update calls never receive a failed parse.
        if (!TmTagsUtil.TryParseTmStatusList(request.Statuses, out var tmStatuses, out var invalidTag))
        {
            ThrowError(r => r.Statuses, string.Format(L.ValidationError_InvalidTmAddr, invalidTag));
        }

        if (!TmTagsUtil.TryParseTmAnalogList(request.Analogs, out var tmAnalogs, out invalidTag))
        {
            ThrowError(r => r.Analogs, string.Format(L.ValidationError_InvalidTmAddr, invalidTag));
        }

        if (!TmTagsUtil.TryParseTmAccumList(request.Accums, out var tmAccums, out invalidTag))
        {
            ThrowError(r => r.Accums, string.Format(L.ValidationError_InvalidTmAddr, invalidTag));
        }

        // The three update calls run concurrently. Mapping waits for all of them, so the response
        // is built from the parsed objects as the updates leave them.
        await Task.WhenAll(
            _infr.OikDataApi.UpdateStatuses(tmStatuses),
            _infr.OikDataApi.UpdateAnalogs(tmAnalogs),
            _infr.OikDataApi.UpdateAccums(tmAccums));

        Response.Statuses.AddRange(tmStatuses.Adapt<List<TmStatusValueDto>>());
        Response.Analogs.AddRange(tmAnalogs.Adapt<List<TmAnalogValueDto>>());
        Response.Accums.AddRange(tmAccums.Adapt<List<TmAccumValueDto>>());
    }

    public class RequestValidator : Validator<TmValuesRequest>
    {
        public RequestValidator()
        {
            // The rule is on the whole request so that one message covers every list being null or
            // empty; for example, an empty Statuses with a non-empty Analogs passes.
            RuleFor(q => q)
                .Must(q => 
                    ! string.IsNullOrEmpty(q.Statuses) ||
                    ! string.IsNullOrEmpty(q.Analogs) ||
                    ! string.IsNullOrEmpty(q.Accums))
                .WithMessage(_ => L.ValidationError_RequiresAtLeastOneTmTag);
        }
    }
}
