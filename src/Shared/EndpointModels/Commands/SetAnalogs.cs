/*
 * Describes POST api/commands/set-analogs, which sends a list of analog addresses and a list of
 * float values.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Commands;

public class SetAnalogsRequest : EndpointRequest
{
    /// <summary>
    /// Both lists start empty rather than null.
    /// </summary>
    public List<string> Analogs { get; set; } = [];

    public List<float> Values { get; set; } = [];
}

public class SetAnalogsData : EndpointWithoutResponseData<SetAnalogsRequest>
{
    public SetAnalogsData()
    {
        HttpMethod = HttpMethod.Post;
        Route = "api/commands/set-analogs";
    }
}
