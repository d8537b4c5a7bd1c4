/*
 * Describes the GET endpoint api/server/metrics, which takes no request and returns the server's
 * name, description, type and version strings, along with an optional build time.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Server;

public class ServerMetricsResponse : EndpointResponse
{
    public string Name { get; set; } = string.Empty;

    /// <summary>The TM server's own description, "type, version x, build y".</summary>
    public string Description { get; set; } = string.Empty;

    public string ServerType { get; set; } = string.Empty;

    public string ServerVersion { get; set; } = string.Empty;

    /// <summary>
    /// Null when the answer gives no build time.
    /// </summary>
    public DateTime? BuildTime { get; set; }
}

public class ServerMetricsData : EndpointWithoutRequestData<ServerMetricsResponse>
{
    public ServerMetricsData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/server/metrics";
    }
}
