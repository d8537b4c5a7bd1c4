/*
 * Describes the GET endpoint api/server/time, which takes no request and returns a single time
 * value.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Server;

public class ServerTimeResponse : EndpointResponse
{
    public DateTime Time { get; set; }
}

public class ServerTimeData : EndpointWithoutRequestData<ServerTimeResponse>
{
    public ServerTimeData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/server/time";
    }
}
