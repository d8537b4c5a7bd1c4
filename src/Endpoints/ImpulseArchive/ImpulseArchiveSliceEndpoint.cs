/*
 * Serves impulse-archive slices for one analog point at a requested step. The nested validator
 * runs first. HandleAsync then parses the address as analog, queries the data API over the window,
 * and appends the mapped DTOs to the response.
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

    public class ImpulseArchiveSliceEndpoint: OikEndpoint<ImpulseArchiveSlicesRequest, ImpulseArchiveSlicesResponse>
    {
        private readonly IUserInfrastructure _infr;

        public ImpulseArchiveSliceEndpoint(IUserInfrastructure infr)
        {
            _infr = infr;
        }
        /// <summary>
        /// Inclusive upper limit for Step, the same value the average endpoint uses; zero also
        /// passes.
        /// </summary>
        private const int _maxStep = 64800;

        public override void Configure()
        {
            Configure(new ImpulseArchiveSlicesData());
        }

        public override async Task HandleAsync(ImpulseArchiveSlicesRequest request, CancellationToken ct)
        {
            var isValid = TmAddr.TryParse(request.Analog, out var validAddr, TmType.Analog);
            if (!isValid)
            {
                // A non-empty address that fails analog parsing is reported here as a validation
                // error on Analog.
                ThrowError(r => r.Analog, L.ValidationError_InvalidTmAddrNoDetails);
                return;
            }
            var ana = new TmAnalog(validAddr);
            // Both times are unwrapped safely because validation has required them and placed
            // EndTime after StartTime.
            IReadOnlyCollection<ITmAnalogRetro>? retro = await _infr.OikDataApi
                .GetImpulseArchiveSlices(ana, new TmAnalogRetroFilter(request.StartTime.Value,
                    request.EndTime.Value, request.Step), PreferApi.Auto);

            // Slices are cast to the instant archive type so mapping uses its members; any other
            // element type throws during enumeration, and a null result appends nothing.
            var result = retro?.Cast<TmAnalogImpulseArchiveInstant>().Adapt<List<SharedRetroDto>>() ?? Enumerable.Empty<SharedRetroDto>();

            Response.Retro.AddRange(result);
        }
        public class RequestValidator : Validator<ImpulseArchiveSlicesRequest>
        {
            public RequestValidator()
            {
                RuleFor(x => x.Analog).NotNull().NotEmpty();
                RuleFor(x => x.StartTime).NotNull();
                RuleFor(x => x.EndTime).NotNull().GreaterThan(x => x.StartTime);
                RuleFor(x => x.Step).InclusiveBetween(0,_maxStep);
            }
        }
    }
}
