/*
 * Serves averaged impulse-archive values for one analog point. FastEndpoints runs the nested
 * validator first. HandleAsync then parses the address text as an analog address, queries the data
 * API over the time window at the requested step, and appends the mapped DTOs to the response.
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

    public class ImpulseArchiveAverageEndpoint: OikEndpoint<ImpulseArchiveAverageRequest, ImpulseArchiveAverageResponse>
    {
        private readonly IUserInfrastructure _infr;

        public ImpulseArchiveAverageEndpoint(IUserInfrastructure infr)
        {
            _infr = infr;
        }
        /// <summary>
        /// Inclusive upper bound the validator puts on Step; zero is also accepted.
        /// </summary>
        private const int _maxStep = 64800;
        public override void Configure()
        {
            Configure(new ImpulseArchiveAverageData());
        }

        public override async Task HandleAsync(ImpulseArchiveAverageRequest request, CancellationToken ct)
        {
            var isValid = TmAddr.TryParse(request.Analog, out var validAddr, TmType.Analog);
            if (!isValid)
            {
                // Ends the request with a validation error on Analog, since the validator only
                // checks that the text is non-empty, not that it parses.
                ThrowError(r => r.Analog, L.ValidationError_InvalidTmAddrNoDetails);
                return;
            }
            var ana = new TmAnalog(validAddr);
            // Value is read unchecked because validation has already rejected null times and an
            // end not after the start.
            IReadOnlyCollection<ITmAnalogRetro>? retro = await _infr.OikDataApi
                .GetImpulseArchiveAverage(ana, new TmAnalogRetroFilter(request.StartTime.Value,
                    request.EndTime.Value, request.Step), PreferApi.Auto);

            // Cast exposes the concrete average type to Mapster and throws if an element is
            // another type; a null result appends nothing.
            var result = retro?.Cast<TmAnalogImpulseArchiveAverage>().Adapt<List<SharedRetroDto>>() ?? Enumerable.Empty<SharedRetroDto>();

            Response.Retro.AddRange(result);
        }
        public class RequestValidator : Validator<ImpulseArchiveAverageRequest>
        {
            public RequestValidator()
            {
                RuleFor(x => x.Analog).NotNull().NotEmpty();
                RuleFor(x => x.StartTime).NotNull();
                RuleFor(x => x.EndTime).NotNull().GreaterThan(x => x.StartTime);
                RuleFor(x => x.Step).InclusiveBetween(0, _maxStep);
            }
        }
    }
}
