/*
 * Loads telemetry values for statuses, analogs and accumulators at a requested Time through the
 * data API's FromRetro calls. Its flow matches the current-values endpoint. The validator demands
 * at least one non-empty tag list plus a Time. The handler parses each list, stopping with a field
 * error that names any rejected tag, then loads all three lists for request.Time concurrently and
 * maps them into the FromRetro DTO lists.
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
public class TmValuesFromRetroEndpoint : OikEndpoint<TmValuesFromRetroRequest, TmValuesFromRetroResponse>
{
    private readonly IUserInfrastructure _infr;

    public TmValuesFromRetroEndpoint(IUserInfrastructure infr)
    {
        _infr = infr;
    }

    public override void Configure()
    {
        Configure(new TmValuesFromRetroData());
    }

    public override async Task HandleAsync(TmValuesFromRetroRequest request, CancellationToken ct)
    {
        // ThrowError stops the handler immediately, so a bad status tag means the analog and
        // accumulator lists are never parsed.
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

        // All three calls get the same request.Time, so every value in one response refers to one
        // moment. The mapping below runs only once every call has completed.
        await Task.WhenAll(
            _infr.OikDataApi.UpdateStatusesFromRetro(tmStatuses, request.Time),
            _infr.OikDataApi.UpdateAnalogsFromRetro(tmAnalogs, request.Time, 0),
            _infr.OikDataApi.UpdateAccumsFromRetro(tmAccums, request.Time));

        Response.Statuses.AddRange(tmStatuses.Adapt<List<TmStatusValueFromRetroDto>>());
        Response.Analogs.AddRange(tmAnalogs.Adapt<List<TmAnalogValueFromRetroDto>>());
        Response.Accums.AddRange(tmAccums.Adapt<List<TmAccumValueFromRetroDto>>());
    }

    public class RequestValidator : Validator<TmValuesFromRetroRequest>
    {
        public RequestValidator()
        {
            RuleFor(q => q)
                .Must(q =>
                    !string.IsNullOrEmpty(q.Statuses) ||
                    !string.IsNullOrEmpty(q.Analogs) ||
                    !string.IsNullOrEmpty(q.Accums))
                .WithMessage(_ => L.ValidationError_RequiresAtLeastOneTmTag);

            // NotEmpty also rejects a value type's default, so a Time left at its default fails
            // here even though it is not null.
            RuleFor(q => q.Time).NotNull().NotEmpty();
        }
    }
}
