/*
 * Describes GET api/documents/cim-scheme-styles, which takes no request and returns a list of
 * style id and value string pairs.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Documents;

public class CimSchemeStylesResponse : EndpointResponse
{
    public List<Dto> Styles { get; set; } = [];

    public class Dto
    {
        public string Id { get; set; } = string.Empty;

        public string Value { get; set; } = string.Empty;
    }
}

public class CimSchemeStylesData : EndpointWithoutRequestData<CimSchemeStylesResponse>
{
    public CimSchemeStylesData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/documents/cim-scheme-styles";
    }
}
