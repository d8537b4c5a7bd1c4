/*
 * Describes the GET endpoint api/settings/global-settings, whose answer is raw bytes declared as
 * application/json.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Settings;

public class GlobalSettingsData : EndpointWithBytesResponseData<EmptyEndpointRequest>
{
    public GlobalSettingsData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/settings/global-settings";
        ContentType = "application/json";
    }
}
