/*
 * Creates a named telemetry tag set of one of three types. Handling parses the request's tag list
 * with the parser for that type and asks the data API to create the set. It then records the name
 * and type on the user's connection, which the delete and fetch endpoints check before acting on a
 * set name. The validator below runs before handling and rejects an empty name or an out-of-range
 * type.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using FastEndpoints;
using FluentValidation;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Resources;


namespace Belbeno.Oik.Web.Endpoints.Tm;


public class TmTagNamedSetCreateEndpoint : OikEndpointWithoutResponse<Shared.EndpointModels.Tm.TmTagNamedSetCreateRequest>
{
    private readonly IUserInfrastructure _infr;
    private readonly IUserConnection _connection;

    public TmTagNamedSetCreateEndpoint(IUserInfrastructure infr, IUserConnection connection)
    {
        _infr = infr;
        _connection = connection;
    }

    public override void Configure()
    {
        Configure(new Shared.EndpointModels.Tm.TmTagNamedSetCreateData());
    }

    public override async Task HandleAsync(Shared.EndpointModels.Tm.TmTagNamedSetCreateRequest request, CancellationToken ct)
    {
        // A type matching none of the three cases falls through the switch, so neither the data
        // API nor the connection is touched.
        switch (request.TmType)
        {
            case Shared.Models.TmTagType.Status:
            {
                // On a parse failure, ThrowError reports the address the parser rejected against
                // the TmTags field and ends the request by throwing, so no set is created.
                if (!Util.TmTagsUtil.TryParseTmStatusList(request.TmTags, out var tmTagList, out var errorAddr))
                    ThrowError(r => r.TmTags, string.Format(L.ValidationError_InvalidTmAddr, errorAddr));

                // The connection is updated only after this call returns, so a failing create
                // leaves no record of the name.
                await _infr.OikDataApi.CreateTmTagNamedSet(request.Name, TmType.Status, tmTagList);
                // The stored type is the shared enum's integer value, the same value the fetch
                // endpoints store for each kind.
                _connection.AddOrUpdateTelemetrySet(request.Name, (int)request.TmType);
                break;
            }
            case Shared.Models.TmTagType.Analog:
            {
                if (!Util.TmTagsUtil.TryParseTmAnalogList(request.TmTags, out var tmTagList, out var errorAddr))
                    ThrowError(r => r.TmTags, string.Format(L.ValidationError_InvalidTmAddr, errorAddr));

                await _infr.OikDataApi.CreateTmTagNamedSet(request.Name, TmType.Analog, tmTagList);
                _connection.AddOrUpdateTelemetrySet(request.Name, (int)request.TmType);
                break;
            }
            case Shared.Models.TmTagType.Accum:
            {
                if (!Util.TmTagsUtil.TryParseTmAccumList(request.TmTags, out var tmTagList, out var errorAddr))
                    ThrowError(r => r.TmTags, string.Format(L.ValidationError_InvalidTmAddr, errorAddr));

                await _infr.OikDataApi.CreateTmTagNamedSet(request.Name, TmType.Accum, tmTagList);
                _connection.AddOrUpdateTelemetrySet(request.Name, (int)request.TmType);
                break;
            }
        }
    }

    public class RequestValidator : Validator<Shared.EndpointModels.Tm.TmTagNamedSetCreateRequest>
    {
        public RequestValidator()
        {
            // The tag list is not checked here; the parser in HandleAsync is what rejects bad
            // addresses.
            RuleFor(q => q.Name).NotNull().NotEmpty();
            RuleFor(q => q.TmType).NotNull().IsInEnum();
        }
    }
}
