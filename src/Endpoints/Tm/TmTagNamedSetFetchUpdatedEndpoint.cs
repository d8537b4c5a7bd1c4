/*
 * Returns the values the data API reports as updated for up to three named telemetry sets, one
 * each for statuses, analogs and accumulators. The steps match the fetch-all endpoint; only the
 * data API methods differ. Each non-empty name already recorded on the user's connection is
 * re-recorded with its fixed type, queried, and mapped with Mapster into the matching response
 * list.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using FastEndpoints;
using FluentValidation;
using Mapster;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Resources;


namespace Belbeno.Oik.Web.Endpoints.Tm;


public class TmTagNamedSetFetchUpdatedEndpoint : OikEndpoint<Shared.EndpointModels.Tm.TmTagNamedSetFetchUpdatedRequest, Shared.EndpointModels.Tm.TmTagNamedSetFetchUpdatedResponse>
{
    private readonly IUserInfrastructure _infr;
    private readonly IUserConnection _connection;

    public TmTagNamedSetFetchUpdatedEndpoint(IUserInfrastructure infr, IUserConnection connection)
    {
        _infr = infr;
        _connection = connection;
    }

    public override void Configure()
    {
        Configure(new Shared.EndpointModels.Tm.TmTagNamedSetFetchUpdatedData());
    }

    public override async Task HandleAsync(Shared.EndpointModels.Tm.TmTagNamedSetFetchUpdatedRequest request, CancellationToken ct)
    {
        // Statuses
        if (!string.IsNullOrEmpty(request.NameStatuses) && _connection.HasTelemetrySet(request.NameStatuses))
        {
            // A name the connection does not hold is skipped without an error. From the response
            // alone, an unknown set therefore looks the same as a set with no updated values.
            _connection.AddOrUpdateTelemetrySet(request.NameStatuses, (int)Shared.Models.TmTagType.Status);
            // The queries are awaited one at a time, so an exception from an earlier one stops the
            // later ones from running.
            var result = await _infr.OikDataApi.GetTmStatusNamedSetUpdatedValues(request.NameStatuses);
            Response.Statuses.AddRange(result.Adapt<List<Shared.EndpointModels.TmStatusRecordDto>>());
        }

        // Analogs
        if (!string.IsNullOrEmpty(request.NameAnalogs) && _connection.HasTelemetrySet(request.NameAnalogs))
        {
            _connection.AddOrUpdateTelemetrySet(request.NameAnalogs, (int)Shared.Models.TmTagType.Analog);
            var result = await _infr.OikDataApi.GetTmAnalogNamedSetUpdatedValues(request.NameAnalogs);
            Response.Analogs.AddRange(result.Adapt<List<Shared.EndpointModels.TmAnalogRecordDto>>());
        }

        // Accums
        if (!string.IsNullOrEmpty(request.NameAccums) && _connection.HasTelemetrySet(request.NameAccums))
        {
            _connection.AddOrUpdateTelemetrySet(request.NameAccums, (int)Shared.Models.TmTagType.Accum);
            var result = await _infr.OikDataApi.GetTmAccumNamedSetUpdatedValues(request.NameAccums);
            Response.Accums.AddRange(result.Adapt<List<Shared.EndpointModels.TmAccumRecordDto>>());
        }
    }

    public class RequestValidator : Validator<Shared.EndpointModels.Tm.TmTagNamedSetFetchUpdatedRequest>
    {
        public RequestValidator()
        {
            // At least one name must be non-empty. The rule sits on the whole request so its
            // message is reported once rather than once per field.
            RuleFor(q => q).Must(q =>
                !string.IsNullOrEmpty(q.NameStatuses) ||
                !string.IsNullOrEmpty(q.NameAnalogs) ||
                !string.IsNullOrEmpty(q.NameAccums)
            ).WithMessage(_ => L.ValidationError_RequiresAtLeastOneTmTag);
        }
    }
}
