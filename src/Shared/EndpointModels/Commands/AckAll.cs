/*
 * Describes POST api/commands/ack-all. Its empty request binds through EmptyRequestBinder.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Commands;

public class AckAllData : EndpointWithoutResponseData<EmptyEndpointRequest>
{
    public AckAllData()
    {
        HttpMethod = HttpMethod.Post;
        Route = "api/commands/ack-all";
    }
}
