/*
 * Serves instantaneous impulse-archive values for one analog point. After validation, the address
 * text is parsed as an analog address, the data API is queried between the start and end times,
 * and the mapped DTOs are appended to the response.
 */
using System.Linq;
using Mapster;
using FastEndpoints;
using FluentValidation;
using Belbeno.Oik.Tm;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Resources;
using Belbeno.Oik.Web.Shared.EndpointModels;
using Belbeno.Oik.Web.Shared.EndpointModels.ImpulseArchive;

namespace Belbeno.Oik.Web.Endpoints.ImpulseArchive
{

    public class ImpulseArchiveInstantEndpoint: OikEndpoint<ImpulseArchiveInstantRequest, ImpulseArchiveInstantResponse>
    {
        private readonly IUserInfrastructure _infr;

        public ImpulseArchiveInstantEndpoint(IUserInfrastructure infr)
        {
            _infr = infr;
        }

        public override void Configure()
        {
            Configure(new ImpulseArchiveInstantData());
        }

        public override async Task HandleAsync(ImpulseArchiveInstantRequest request, CancellationToken ct)
        {
            var isValid = TmAddr.TryParse(request.Analog, out var validAddr, TmType.Analog);
            if (!isValid)
            {
                // Reports a malformed address as a validation error on the Analog field; the
                // validator alone would accept any non-empty text.
                ThrowError(r => r.Analog, L.ValidationError_InvalidTmAddrNoDetails);
                return;
            }
            var ana = new TmAnalog(validAddr);
            // Step is passed as null, so the filter carries only the time window; validation
            // guarantees both times are set and ordered.
            IReadOnlyCollection<ITmAnalogRetro>? retro = await _infr.OikDataApi
                .GetImpulseArchiveInstant(ana, new TmAnalogRetroFilter(request.StartTime.Value,
                    request.EndTime.Value, null), PreferApi.Auto);

            // Elements are mapped as returned, with no cast to a concrete type; a null result
            // appends nothing.
            var result = retro?.Adapt<List<SharedRetroDto>>() ?? Enumerable.Empty<SharedRetroDto>();

            Response.Retro.AddRange(result);
        }
        public class RequestValidator : Validator<ImpulseArchiveInstantRequest>
        {
            public RequestValidator()
            {
                RuleFor(x => x.Analog).NotNull().NotEmpty();
                RuleFor(x => x.StartTime).NotNull();
                // No Step rule here, because the request's Step is never read.
                RuleFor(x => x.EndTime).NotNull().GreaterThan(x => x.StartTime);
            }
        }
    }
}
