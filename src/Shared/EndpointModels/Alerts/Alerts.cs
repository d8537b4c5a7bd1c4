/*
 * Describes GET api/alerts, which takes no request and returns a list of alerts. Each alert has a
 * string id, a telemetry address, a name, an importance, flags and an optional time.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Alerts;

public class AlertsResponse : EndpointResponse
{
    public List<Dto> Alerts { get; set; } = [];

    public class Dto
    {
        public string Id { get; set; } = string.Empty;

        public string TmAddr { get; set; } = string.Empty;

        public string Name { get; set; } = string.Empty;

        public int Importance { get; set; }

        public bool IsActive { get; set; }

        public bool IsUnacked { get; set; }

        /// <summary>
        /// Nullable, so clients must handle an alert that comes without a time.
        /// </summary>
        public DateTime? Time { get; set; }
    }
}

public class AlertsData : EndpointWithoutRequestData<AlertsResponse>
{
    public AlertsData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/alerts";
    }
}
