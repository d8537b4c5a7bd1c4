/*
 * Describes the POST endpoint api/user/login. Its request derives from AnonymousEndpointRequest
 * and carries a Username and Password, and its answer is a Token string.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.User;

public class LoginRequest : AnonymousEndpointRequest
{
    public string Username { get; set; } = string.Empty;

    public string Password { get; set; } = string.Empty;
}

public class LoginResponse : EndpointResponse
{
    public string Token { get; set; } = string.Empty;
}

public class LoginData : EndpointData<LoginRequest, LoginResponse>
{
    public LoginData()
    {
        HttpMethod = HttpMethod.Post;
        Route = "api/user/login";
    }
}
