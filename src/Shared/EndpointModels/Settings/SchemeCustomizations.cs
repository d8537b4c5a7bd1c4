/*
 * Describes the GET endpoint api/settings/scheme-customizations, which takes no request and
 * returns a list of customizations. Each one pairs a CustomizationId and a string Value with a
 * VoltageLevel and a Color string.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Settings;

public class SchemeCustomizationsResponse : EndpointResponse
{
    public List<Dto> Customizations { get; set; } = [];

    public class Dto
    {
        public int CustomizationId { get; set; }

        public string Value { get; set; } = string.Empty;

        public int VoltageLevel { get; set; }

        public string Color { get; set; } = string.Empty;
    }
}

public class SchemeCustomizationsData : EndpointWithoutRequestData<SchemeCustomizationsResponse>
{
    public SchemeCustomizationsData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/settings/scheme-customizations";
    }
}
