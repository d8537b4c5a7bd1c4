/*
 * Describes the GET endpoint api/tm-tree/tm-categories, which sends a ChannelId and RtuId. It gets
 * both ids back with their ChannelName and RtuName, and the answer carries no tag lists.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.TmTree;

public class TmCategoriesRequest : EndpointRequest
{
    public int ChannelId { get; set; }

    public int RtuId { get; set; }
}

public class TmCategoriesResponse : EndpointResponse
{
    public int ChannelId { get; set; }

    public string ChannelName { get; set; } = string.Empty;

    public int RtuId { get; set; }

    public string RtuName { get; set; } = string.Empty;
}

public class TmCategoriesData : EndpointData<TmCategoriesRequest, TmCategoriesResponse>
{
    public TmCategoriesData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/tm-tree/tm-categories";
    }
}
