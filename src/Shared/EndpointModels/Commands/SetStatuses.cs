/*
 * Describes POST api/commands/set-statuses, which sends a list of status addresses and a list of
 * integer values.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Commands;

public class SetStatusesRequest : EndpointRequest
{
    public List<string> Statuses { get; set; } = [];

    public List<int> Values { get; set; } = [];
}

public class SetStatusesData : EndpointWithoutResponseData<SetStatusesRequest>
{
    public SetStatusesData()
    {
        HttpMethod = HttpMethod.Post;
        Route = "api/commands/set-statuses";
    }
}
