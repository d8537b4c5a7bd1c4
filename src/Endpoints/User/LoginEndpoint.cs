/*
 * Handles a login request by passing the username and password to IUserService, then returns
 * either the issued token or a 401 that carries the service's error message.
 */
using System.Security.Claims;
using FastEndpoints;
using FluentValidation;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Shared;
using Belbeno.Oik.Web.Shared.EndpointModels.User;
using Serilog;
using ILogger = Serilog.ILogger;
using LoginRequest = Belbeno.Oik.Web.Shared.EndpointModels.User.LoginRequest;

namespace Belbeno.Oik.Web.Endpoints.User;

public class LoginEndpoint(IUserService userService) : OikEndpoint<LoginRequest, LoginResponse>
{
    public override void Configure()
    {
        Configure(new LoginData());
    }

    public override async Task HandleAsync(LoginRequest request, CancellationToken ct)
    {
        var result = userService.Login(request.Username, request.Password);
        if (!result.IsSuccess)
        {
            Log.Debug("Unsuccessful login for user {User}: {Reason}", request.Username, result.ErrorMessage);
            // The failure message is added as an error and sent with status 401; the return keeps
            // Response from being set.
            AddError(result.ErrorMessage);
            await Send.ErrorsAsync(StatusCodes.Status401Unauthorized, ct);
            return;
        }

        Log.Debug("Successful login for user {User}", request.Username);
        Response = new LoginResponse { Token = result.Token };
    }

    /// <summary>
    /// FastEndpoints runs this validator before HandleAsync, so a null or empty username or
    /// password is rejected before it reaches the user service.
    /// </summary>
    public class RequestValidator : Validator<LoginRequest>
    {
        public RequestValidator()
        {
            RuleFor(q => q.Username).NotNull().NotEmpty();
            RuleFor(q => q.Password).NotNull().NotEmpty();
        }
    }
}
