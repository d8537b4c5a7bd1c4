/*
 * Accepts the telecontrol password from a user who holds the matching permission and passes it to
 * a telecontrol service. The validator rejects a missing or empty password before the handler
 * runs. Without the permission, the handler returns 403 and never touches the service.
 */
using FastEndpoints;
using FluentValidation;
using Belbeno.Oik.Web.Endpoints;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Models;
using Belbeno.Oik.Web.Shared.EndpointModels;
using Belbeno.Oik.Web.Shared.EndpointModels.Commands;
using Belbeno.Oik.Web.Shared.Models;
using Microsoft.Extensions.Configuration;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Belbeno.Oik.Web.Endpoints.Commands
{
  public class InputTelecontrolPasswordEndpoint : OikEndpointWithoutResponse<InputTelecontrolPasswordRequest>
  {
    private readonly IUserInfrastructure _infr;
    private readonly IUserInfo _user;
    private readonly SecurityConfig _securityConfig;

    /// <summary>
    /// <see cref="Endpoint{TRequest, TResponse}.Configure()"/>
    /// </summary>
    public override void Configure()
    {
      Configure(new InputTelecontrolPasswordData());
    }

    public InputTelecontrolPasswordEndpoint(IUserInfrastructure infr, IUserInfo user, SecurityConfig securityConfig)
    {
      _infr = infr;
      _user = user;
      _securityConfig = securityConfig;
    }

    /// <summary>
    /// <see cref="Endpoint{TRequest, TResponse}.HandleAsync(TRequest, CancellationToken)"/>
    /// </summary>
    public override async Task HandleAsync(InputTelecontrolPasswordRequest request, CancellationToken ct)
    {
      if (!_user.Can(UserPermissions.TmTelecontrolPasswordInput, _securityConfig))
      {
        await Send.ForbiddenAsync(ct);
        return;
      }

      // A new service is built for each request from the user's infrastructure and its data API,
      // so the endpoint keeps no service instance between calls.
      var service = new Belbeno.Oik.Tm.Services.TmTelecontrolService(_infr, _infr.OikDataApi);
      await service.InputTelecontrolPassword(request.Password);
    }

    public class RequestValidator : Validator<InputTelecontrolPasswordRequest>
    {
      public RequestValidator()
      {
        // For a string, NotEmpty also rejects whitespace-only values, so a password made only of
        // spaces fails validation.
        RuleFor(q => q.Password).NotNull().NotEmpty();
      }
    }
  }
}
