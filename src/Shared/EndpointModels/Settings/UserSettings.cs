/*
 * Describes the GET endpoint api/settings/user-settings, whose answer is raw bytes declared as
 * application/json.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Settings;

public class UserSettingsData : EndpointWithBytesResponseData<EmptyEndpointRequest>
{
    public UserSettingsData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/settings/user-settings";
        ContentType = "application/json";
    }
}
