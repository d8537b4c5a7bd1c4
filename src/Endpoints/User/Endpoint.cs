/*
 * Returns the current user's details by mapping the injected IUserInfo into a UserResponse with
 * Mapster; the handler finishes synchronously.
 */
using FastEndpoints;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Shared.EndpointModels.User;
using Mapster;

namespace Belbeno.Oik.Web.Endpoints.User;

public class Endpoint(IUserInfo user) : OikEndpointWithoutRequest<UserResponse>
{
    public override void Configure()
    {
        Configure(new UserData());
    }

    public override Task HandleAsync(CancellationToken ct)
    {
        Response = user.Adapt<UserResponse>();

        return Task.CompletedTask;
    }
}
