/*
 * Describes GET api/documents/cim-scheme-custom-elements, which takes no request and returns a
 * list of id and value string pairs.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Documents;

public class CimSchemeCustomElementsResponse : EndpointResponse
{
    public List<Dto> CustomElements { get; set; } = [];

    public class Dto
    {
        public string Id { get; set; } = string.Empty;

        /// <summary>
        /// Both strings start empty when they are not set.
        /// </summary>
        public string Value { get; set; } = string.Empty;
    }
}

public class CimSchemeCustomElementsData : EndpointWithoutRequestData<CimSchemeCustomElementsResponse>
{
    public CimSchemeCustomElementsData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/documents/cim-scheme-custom-elements";
    }
}
