/*
 * Describes GET api/alerts/digest, a lighter alert list. Each entry carries only importance, the
 * active flag and the active-unacked flag, with no id, address or name.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Alerts;

public class AlertsDigestResponse : EndpointResponse
{
    public List<Dto> Alerts { get; set; } = [];

    public class Dto
    {
        public int Importance { get; set; }

        public bool IsActive { get; set; }

        public bool IsActiveUnacked { get; set; }
    }
}

public class AlertsDigestData : EndpointWithoutRequestData<AlertsDigestResponse>
{
    public AlertsDigestData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/alerts/digest";
    }
}
