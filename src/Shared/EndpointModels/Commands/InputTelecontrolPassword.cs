/*
 * Describes POST api/commands/input-telecontrol-password, which posts one password string and has
 * no response body.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Commands;

public class InputTelecontrolPasswordRequest : EndpointRequest
{
    /// <summary>
    /// Starts as an empty string when the field is not bound.
    /// </summary>
    public string Password { get; set; } = string.Empty;
}

public class InputTelecontrolPasswordData : EndpointWithoutResponseData<InputTelecontrolPasswordRequest>
{
    public InputTelecontrolPasswordData()
    {
        HttpMethod = HttpMethod.Post;
        Route = "api/commands/input-telecontrol-password";
    }
}
