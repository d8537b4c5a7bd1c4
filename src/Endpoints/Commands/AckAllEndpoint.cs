/*
 * Acknowledges every analog and status at once for a user who holds the acknowledge-command
 * permission. The handler checks that permission first and then sends both acknowledgements to the
 * data API.
 */
using FastEndpoints;
using Belbeno.Oik.Tm;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Endpoints;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Models;
using Belbeno.Oik.Web.Shared.EndpointModels;
using Belbeno.Oik.Web.Shared.EndpointModels.Commands;
using Belbeno.Oik.Web.Shared.Models;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Belbeno.Oik.Web.Endpoints.Commands
{
  public class AckAllEndpoint : OikEndpointWithoutResponse<EmptyEndpointRequest>
  {
    private readonly IUserInfrastructure _infr;
    private readonly IUserInfo _user;
    private readonly SecurityConfig _securityConfig;

    /// <summary>
    /// <see cref="Endpoint{TRequest, TResponse}.Configure()"/>
    /// </summary>
    public override void Configure()
    {
      Configure(new AckAllData());
    }

    public AckAllEndpoint(IUserInfrastructure infr, IUserInfo user, SecurityConfig securityConfig)
    {
      _infr = infr;
      _user = user;
      _securityConfig = securityConfig;
    }

    /// <summary>
    /// <see cref="Endpoint{TRequest, TResponse}.HandleAsync(TRequest, CancellationToken)"/>
    /// </summary>
    public override async Task HandleAsync(EmptyEndpointRequest request, CancellationToken ct)
    {
      // The permission is checked against the injected security config. A user without it gets 403
      // and no acknowledgement is sent.
      if (!_user.Can(UserPermissions.TmAckCmd, _securityConfig))
      {
        await Send.ForbiddenAsync(ct);
        return;
      }

      // The two acknowledgements run concurrently, and the request completes only after both
      // finish. If either fails, the awaited WhenAll rethrows the failure.
      await Task.WhenAll(
              _infr.OikDataApi.AckAllAnalogs(PreferApi.Default),
              _infr.OikDataApi.AckAllStatuses(PreferApi.Default)
          );
    }
  }
}
