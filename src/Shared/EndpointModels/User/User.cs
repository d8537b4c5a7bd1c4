/*
 * Describes the GET endpoint api/user, which takes no request and returns the user's Id and
 * GroupId, name, category, UserPermissions and whether the user is anonymous.
 */
using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.Shared.EndpointModels.User;

public class UserResponse : EndpointResponse
{
    public int Id { get; set; }

    public int GroupId { get; set; }

    public string Name { get; set; } = string.Empty;

    public string Category { get; set; } = string.Empty;

    public UserPermissions Permissions { get; set; }

    public bool IsAnonymous { get; set; }
}

public class UserData : EndpointWithoutRequestData<UserResponse>
{
    public UserData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/user";
    }
}
