/*
 * Returns the TM tree statuses of one RTU on one channel, together with the channel and RTU names.
 * Three data API calls run one after another, and their results fill the response, with the
 * statuses mapped to TmStatusDto by Mapster.
 */
using FastEndpoints;
using FluentValidation;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Shared.EndpointModels;
using Belbeno.Oik.Web.Shared.EndpointModels.TmTree;
using Mapster;

namespace Belbeno.Oik.Web.Endpoints.TmTree;

public class TmStatusesEndpoint: OikEndpoint<TmStatusesRequest, TmStatusesResponse> {
  private readonly IUserInfrastructure _infr;

  public TmStatusesEndpoint(IUserInfrastructure infr) {
    _infr = infr;
  }

  public override void Configure() {
    Configure(new TmStatusesData());
  }

  public override async Task HandleAsync(TmStatusesRequest request, CancellationToken ct) {
    string channelName = await _infr.OikDataApi.GetChannelName(request.ChannelId);
    string rtuName = await _infr.OikDataApi.GetRtuName(request.ChannelId, request.RtuId);
    var statuses = await _infr.OikDataApi.GetTmTreeStatuses(request.ChannelId, request.RtuId);

    Response.ChannelName = channelName;
    Response.RtuName = rtuName;
    Response.Statuses.AddRange(statuses.Adapt<List<TmStatusDto>>());
  }
  
  public class RequestValidator : Validator<TmStatusesRequest> {
    public RequestValidator() {
      // Channel ids 0 to 254 and RTU ids 1 to 255 pass; for example, a ChannelId of 255 or an
      // RtuId of 0 is rejected before the handler runs.
      RuleFor(q => q.ChannelId).InclusiveBetween(0, 254);
      RuleFor(q => q.RtuId).InclusiveBetween(1, 255);
    }
  }
}
