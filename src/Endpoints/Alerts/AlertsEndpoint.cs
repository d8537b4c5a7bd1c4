/*
 * Returns the current alert list, fetched through the user's data API and mapped to response DTOs.
 */
using FastEndpoints;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Services;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Shared.EndpointModels.Alerts;
using Belbeno.Oik.Web.Shared.Models;
using Mapster;
using System.Collections.Frozen;
using System.Linq.Expressions;

namespace Belbeno.Oik.Web.Endpoints.Alerts
{
    public class AlertsEndpoint : OikEndpointWithoutRequest<AlertsResponse>
    {
        private readonly IUserInfrastructure _infr;

        public AlertsEndpoint(IUserInfrastructure infr)
        {
            _infr = infr;
        }

        public override void Configure()
        {
            Configure(new AlertsData());
        }

        public override async Task HandleAsync(CancellationToken ct)
        {
            IReadOnlyCollection<TmAlert> alerts = await _infr.OikDataApi.GetAlerts(PreferApi.Auto);

            // Mapster projects each TmAlert to a Dto by matching member names. The result is
            // appended, so an empty collection gives an empty response list.
            Response.Alerts.AddRange(alerts.Adapt<List<AlertsResponse.Dto>>());
        }
    }
}
