/*
 * Describes the GET endpoint api/placards/types, which takes no request and lists placard types,
 * each with an id, a name, a numeric Action and an optional icon.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Placards;

public class PlacardTypesResponse : EndpointResponse
{
    public List<Dto> Placards { get; set; } = [];

    public class Dto
    {
        public int Id { get; set; }

        public string Name { get; set; } = string.Empty;

        public int Action { get; set; }

        /// <summary>
        /// Raw icon bytes, or null.
        /// </summary>
        public byte[]? Icon { get; set; }
    }
}

public class PlacardTypesData : EndpointWithoutRequestData<PlacardTypesResponse>
{
    public PlacardTypesData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/placards/types";
    }
}
