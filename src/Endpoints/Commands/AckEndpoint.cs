/*
 * Acknowledges a chosen set of status and analog tags sent as string lists. The validator demands
 * at least one non-empty list. The handler then checks permission, parses both lists, and only
 * after that acknowledges each parsed tag one by one.
 */
using FastEndpoints;
using FluentValidation;
using Belbeno.Oik.Tm;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Endpoints;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Models;
using Belbeno.Oik.Web.Resources;
using Belbeno.Oik.Web.Shared.EndpointModels;
using Belbeno.Oik.Web.Shared.EndpointModels.Commands;
using Belbeno.Oik.Web.Shared.Models;
using Belbeno.Oik.Web.Util;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Belbeno.Oik.Web.Endpoints.Commands
{
  public class AckEndpoint : OikEndpointWithoutResponse<AckRequest>
  {
    private readonly IUserInfrastructure _infr;
    private readonly IUserInfo _user;
    private readonly SecurityConfig _securityConfig;

    /// <summary>
    /// <see cref="Endpoint{TRequest, TResponse}.Configure()"/>
    /// </summary>
    public override void Configure()
    {
      Configure(new AckData());
    }

    public AckEndpoint(IUserInfrastructure infr, IUserInfo user, SecurityConfig securityConfig)
    {
      _infr = infr;
      _user = user;
      _securityConfig = securityConfig;
    }

    /// <summary>
    /// <see cref="Endpoint{TRequest, TResponse}.HandleAsync(TRequest, CancellationToken)"/>
    /// </summary>
    public override async Task HandleAsync(AckRequest request, CancellationToken ct)
    {
      if (!_user.Can(UserPermissions.TmAckCmd, _securityConfig))
      {
        await Send.ForbiddenAsync(ct);
        return;
      }

      // Both lists are parsed before any acknowledgement, so a bad tag in either list rejects the
      // whole request and nothing is acknowledged.
      if (!TmTagsUtil.TryParseTmStatusList(
          request.Statuses,
          out var statuses,
          out var statusParseErrorTag))
      {
        // ThrowError ends the handler with a validation failure on the Statuses field. The message
        // is formatted with the tag that failed to parse.
        ThrowError(
            x => x.Statuses,
            string.Format(L.ValidationError_InvalidTmAddr, statusParseErrorTag)
        );
      }

      if (!TmTagsUtil.TryParseTmAnalogList(
          request.Analogs,
          out var tmAnalogs,
          out var analogParseErrorTag))
      {
        ThrowError(
            x => x.Analogs,
            string.Format(L.ValidationError_InvalidTmAddr, analogParseErrorTag)
        );
      }

      // Acknowledgements are awaited one at a time, statuses before analogs. A failing call stops
      // the remaining ones, and the tags before it stay acknowledged.
      foreach (var status in statuses)
        await _infr.OikDataApi.AckStatus(status, PreferApi.Default);

      foreach (var tmAnalog in tmAnalogs)
        await _infr.OikDataApi.AckAnalog(tmAnalog, PreferApi.Default);
    }

    public class RequestValidator : Validator<AckRequest>
    {
      public RequestValidator()
      {
        // The rule looks at the whole request, so sending only analogs or only statuses passes,
        // while both lists missing or empty fails.
        RuleFor(q => q)
            .Must(q => !q.Statuses.IsNullOrEmpty() || !q.Analogs.IsNullOrEmpty())
            .WithMessage(L.ValidationError_RequiresAtLeastOneTmTag);
      }
    }
  }
}
