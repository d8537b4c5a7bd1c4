/*
 * Describes POST api/commands/move-placard. It sends a placard Guid, new X and Y offsets as
 * doubles, and an equipment name, with no response body.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Commands;

public class MovePlacardRequest : EndpointRequest
{
    public Guid Id { get; set; }

    public double OffsetX { get; set; }

    public double OffsetY { get; set; }

    public string EquipmentName { get; set; } = string.Empty;
}

public class MovePlacardData : EndpointWithoutResponseData<MovePlacardRequest>
{
    public MovePlacardData()
    {
        HttpMethod = HttpMethod.Post;
        Route = "api/commands/move-placard";
    }
}
