/*
 * Describes the GET endpoint api/server, which takes no request and answers with the host, a
 * server name string and an IsOnline flag.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Server;

public class ServerResponse : EndpointResponse
{
    public string Host { get; set; } = string.Empty;

    public string Server { get; set; } = string.Empty;

    public bool IsOnline { get; set; }
}

public class ServerData : EndpointWithoutRequestData<ServerResponse>
{
    public ServerData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/server";
    }
}
