/*
 * Deletes a named telemetry tag set on the data API, but only for names the user's connection
 * already records. An unknown name is answered with Not Found and the API is not called. Otherwise
 * the request's type picks which kind of set to delete, and the name is then removed from the
 * connection.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using FastEndpoints;
using FluentValidation;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Interfaces;


namespace Belbeno.Oik.Web.Endpoints.Tm;


public class TmTagNamedSetDeleteEndpoint : OikEndpointWithoutResponse<Shared.EndpointModels.Tm.TmTagNamedSetDeleteRequest>
{
    private readonly IUserInfrastructure _infr;
    private readonly IUserConnection _connection;

    public TmTagNamedSetDeleteEndpoint(IUserInfrastructure infr, IUserConnection connection)
    {
        _infr = infr;
        _connection = connection;
    }

    public override void Configure()
    {
        Configure(new Shared.EndpointModels.Tm.TmTagNamedSetDeleteData());
    }

    public override async Task HandleAsync(Shared.EndpointModels.Tm.TmTagNamedSetDeleteRequest request, CancellationToken ct)
    {
        // The lookup is by name only, so the request's type is not compared with the type the
        // connection recorded for that name.
        if (!_connection.HasTelemetrySet(request.Name))
        {
            await Send.NotFoundAsync(ct);
            return;
        }
        else
        {
            // A type outside the three cases skips the API call but still reaches the removal
            // below.
            switch (request.TmType)
            {
                case Shared.Models.TmTagType.Status:
                {
                    await _infr.OikDataApi.DeleteTmTagNamedSet(request.Name, TmType.Status);
                    break;
                }
                case Shared.Models.TmTagType.Analog:
                {
                    await _infr.OikDataApi.DeleteTmTagNamedSet(request.Name, TmType.Analog);
                    break;
                }
                case Shared.Models.TmTagType.Accum:
                {
                    await _infr.OikDataApi.DeleteTmTagNamedSet(request.Name, TmType.Accum);
                    break;
                }
            }

            // The connection entry is dropped only after the server delete, so if that call fails
            // the set stays recorded and can be deleted again.
            _connection.DeleteTelemetrySet(request.Name);
        }

    }

    public class RequestValidator : Validator<Shared.EndpointModels.Tm.TmTagNamedSetDeleteRequest>
    {
        public RequestValidator()
        {
            // Both fields are required, and validation runs before HandleAsync, so an empty name
            // never reaches the connection lookup.
            RuleFor(q => q.Name).NotNull().NotEmpty();
            RuleFor(q => q.TmType).NotNull().IsInEnum();
        }
    }
}
