/*
 * Describes the GET endpoint api/placards/is-index-taken, which sends a placard TypeId with an
 * optional Index and gets back a single boolean Result.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Placards;

public class PlacardsIsIndexTakenRequest : EndpointRequest
{
    public int TypeId { get; set; }

    /// <summary>
    /// Nullable, so the request may be sent without an index.
    /// </summary>
    public int? Index { get; set; }
}

public class PlacardsIsIndexTakenResponse : EndpointResponse
{
    public bool Result { get; set; }
}

public class PlacardsIsIndexTakenData : EndpointData<PlacardsIsIndexTakenRequest, PlacardsIsIndexTakenResponse>
{
    public PlacardsIsIndexTakenData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/placards/is-index-taken";
    }
}
