/*
 * Returns every current value of up to three named telemetry sets, one each for statuses, analogs
 * and accumulators. A name is handled only when it is non-empty and already recorded on the user's
 * connection. A name that fails either test is skipped without an error, and its list in the
 * response is left untouched. The three data API calls run one after another, and each result is
 * mapped with Mapster into the matching DTO list.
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


public class TmTagNamedSetFetchAllEndpoint : OikEndpoint<Shared.EndpointModels.Tm.TmTagNamedSetFetchAllRequest, Shared.EndpointModels.Tm.TmTagNamedSetFetchAllResponse>
{
    private readonly IUserInfrastructure _infr;
    private readonly IUserConnection _connection;

    public TmTagNamedSetFetchAllEndpoint(IUserInfrastructure infr, IUserConnection connection)
    {
        _infr = infr;
        _connection = connection;
    }

    public override void Configure()
    {
        Configure(new Shared.EndpointModels.Tm.TmTagNamedSetFetchAllData());
    }

    public override async Task HandleAsync(Shared.EndpointModels.Tm.TmTagNamedSetFetchAllRequest request, CancellationToken ct)
    {
        // Statuses
        if (!string.IsNullOrEmpty(request.NameStatuses) && _connection.HasTelemetrySet(request.NameStatuses))
        {
            // Re-recording the name with a fixed type means a set fetched here as statuses is
            // stored as a status set, whatever type it was created with.
            _connection.AddOrUpdateTelemetrySet(request.NameStatuses, (int)Shared.Models.TmTagType.Status);
            var result = await _infr.OikDataApi.GetTmStatusNamedSetAllValues(request.NameStatuses);
            Response.Statuses.AddRange(result.Adapt<List<Shared.EndpointModels.TmStatusRecordDto>>());
        }

        // Analogs
        if (!string.IsNullOrEmpty(request.NameAnalogs) && _connection.HasTelemetrySet(request.NameAnalogs))
        {
            _connection.AddOrUpdateTelemetrySet(request.NameAnalogs, (int)Shared.Models.TmTagType.Analog);
            // Because each query is awaited in turn, an exception from an earlier one stops the
            // later ones from running.
            var result = await _infr.OikDataApi.GetTmAnalogNamedSetAllValues(request.NameAnalogs);
            Response.Analogs.AddRange(result.Adapt<List<Shared.EndpointModels.TmAnalogRecordDto>>());
        }

        // Accums
        if (!string.IsNullOrEmpty(request.NameAccums) && _connection.HasTelemetrySet(request.NameAccums))
        {
            _connection.AddOrUpdateTelemetrySet(request.NameAccums, (int)Shared.Models.TmTagType.Accum);
            var result = await _infr.OikDataApi.GetTmAccumNamedSetAllValues(request.NameAccums);
            Response.Accums.AddRange(result.Adapt<List<Shared.EndpointModels.TmAccumRecordDto>>());
        }
    }

    public class RequestValidator : Validator<Shared.EndpointModels.Tm.TmTagNamedSetFetchAllRequest>
    {
        public RequestValidator()
        {
            // The rule is placed on the whole request so that one message covers the case where
            // all three names are empty. A request that names only unknown sets still passes and
            // gets empty lists.
            RuleFor(q => q).Must(q =>
                !string.IsNullOrEmpty(q.NameStatuses) ||
                !string.IsNullOrEmpty(q.NameAnalogs)  ||
                !string.IsNullOrEmpty(q.NameAccums)
            ).WithMessage(_ => L.ValidationError_RequiresAtLeastOneTmTag);
        }
    }
}
