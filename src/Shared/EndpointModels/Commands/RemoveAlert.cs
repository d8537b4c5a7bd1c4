/*
 * Describes POST api/commands/remove-alert, which removes one alert by string id. The
 * remove-alerts endpoint handles several.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Commands;

public class RemoveAlertRequest : EndpointRequest
{
    public string Id { get; set; } = string.Empty;
}

public class RemoveAlertData : EndpointWithoutResponseData<RemoveAlertRequest>
{
    public RemoveAlertData()
    {
        HttpMethod = HttpMethod.Post;
        Route = "api/commands/remove-alert";
    }
}
