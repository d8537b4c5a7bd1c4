/*
 * Groups the telemetry tree endpoints that list channels and RTUs and return per-RTU accumulator
 * and analog values. Each endpoint calls the data API from the injected user infrastructure for
 * names and lists, then maps the results with Mapster into its response; no endpoint keeps state
 * between requests. Validators bound ChannelId to 0–254 and RtuId to 1–255, so out-of-range ids
 * are rejected before any data call. The channel-and-RTU endpoint is the only one that loops,
 * issuing one RTU query per channel.
 */
using FastEndpoints;
using FluentValidation;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Shared.EndpointModels;
using Belbeno.Oik.Web.Shared.EndpointModels.TmTree;
using Mapster;

namespace Belbeno.Oik.Web.Endpoints.TmTree
{
    /// <summary>
    /// Телеметрия. Значения накопительных параметров
    /// </summary>
    public class TmAccumsEndpoint : OikEndpoint<TmAccumsRequest, TmAccumsResponse>
    {
        /// <summary>
        /// Only OikDataApi is used from the injected infrastructure.
        /// </summary>
        private readonly IUserInfrastructure _infr;

        public TmAccumsEndpoint(IUserInfrastructure infr)
        {
            _infr = infr;
        }

        public override void Configure()
        {
            Configure(new TmAccumsData());
        }

        /// <summary>
        /// The channel name, RTU name and accumulator list are fetched one after another, each
        /// awaited before the next starts. If any call throws, none of the response fields below
        /// are set.
        /// </summary>
        public override async Task HandleAsync(TmAccumsRequest request, CancellationToken ct)
        {
            var channelName = await _infr.OikDataApi.GetChannelName(request.ChannelId);
            var rtuName = await _infr.OikDataApi.GetRtuName(request.ChannelId, request.RtuId);
            var accums = await _infr.OikDataApi.GetTmTreeAccums(request.ChannelId, request.RtuId);

            Response.ChannelName = channelName;
            Response.RtuName = rtuName;
            Response.Accums.AddRange(accums.Adapt<List<TmAccumDto>>());
        }

        public class RequestValidator : Validator<TmAccumsRequest>
        {
            public RequestValidator()
            {
                // For example, ChannelId 255 or RtuId 0 fails here and the handler never runs.
                // Both ranges fit in a byte, with 255 excluded for channels and 0 excluded for
                // RTUs.
                RuleFor(q => q.ChannelId).InclusiveBetween(0, 254);
                RuleFor(q => q.RtuId).InclusiveBetween(1, 255);
            }
        }
    }


    /// <summary>
    /// Телеметрия. Значения аналоговых параметров
    /// </summary>
    public class TmAnalogsEndpoint : OikEndpoint<TmAnalogsRequest, TmAnalogsResponse>
    {
        private readonly IUserInfrastructure _infr;

        public TmAnalogsEndpoint(IUserInfrastructure infr)
        {
            _infr = infr;
        }

        public override void Configure()
        {
            Configure(new TmAnalogsData());
        }

        /// <summary>
        /// Same sequence as the accumulator endpoint, except that the third call lists the analog
        /// parameters of the channel and RTU.
        /// </summary>
        public override async Task HandleAsync(TmAnalogsRequest request, CancellationToken ct)
        {
            var channelName = await _infr.OikDataApi.GetChannelName(request.ChannelId);
            var rtuName = await _infr.OikDataApi.GetRtuName(request.ChannelId, request.RtuId);
            var analogs = await _infr.OikDataApi.GetTmTreeAnalogs(request.ChannelId, request.RtuId);

            Response.ChannelName = channelName;
            Response.RtuName = rtuName;
            Response.Analogs.AddRange(analogs.Adapt<List<TmAnalogDto>>());
        }

        public class RequestValidator : Validator<TmAnalogsRequest>
        {
            public RequestValidator()
            {
                RuleFor(q => q.ChannelId).InclusiveBetween(0, 254);
                RuleFor(q => q.RtuId).InclusiveBetween(1, 255);
            }
        }
    }


    /// <summary>
    /// Телеметрия. Категории параметров устройства
    /// </summary>
    public class TmCategoriesEndpoint : OikEndpoint<TmCategoriesRequest, TmCategoriesResponse>
    {
        private readonly IUserInfrastructure _infr;

        public TmCategoriesEndpoint(IUserInfrastructure infr)
        {
            _infr = infr;
        }

        public override void Configure()
        {
            Configure(new TmCategoriesData());
        }

        /// <summary>
        /// Only identifiers and names are filled. The ids are echoed from the request, and no
        /// category list is fetched in this handler.
        /// </summary>
        public override async Task HandleAsync(TmCategoriesRequest request, CancellationToken ct)
        {
            var channelName = await _infr.OikDataApi.GetChannelName(request.ChannelId);
            var rtuName = await _infr.OikDataApi.GetRtuName(request.ChannelId, request.RtuId);

            Response.ChannelId = request.ChannelId;
            Response.ChannelName = channelName;
            Response.RtuId = request.RtuId;
            Response.RtuName = rtuName;
        }

        public class RequestValidator : Validator<TmCategoriesRequest>
        {
            public RequestValidator()
            {
                RuleFor(q => q.ChannelId).InclusiveBetween(0, 254);
                RuleFor(q => q.RtuId).InclusiveBetween(1, 255);
            }
        }
    }


    /// <summary>
    /// Телеметрия. Перечень каналов и все УСПД
    /// </summary>
    public class TmChannelAndRtusEndpoint : OikEndpointWithoutRequest<TmChannelsAndRtusResponse>
    {
        private readonly IUserInfrastructure _infr;

        public TmChannelAndRtusEndpoint(IUserInfrastructure infr)
        {
            _infr = infr;
        }

        public override void Configure()
        {
            Configure(new TmChannelsAndRtusData());
        }

        /// <summary>
        /// Makes one GetTmTreeRtus call per channel, sequentially, so N channels cost N+1 data
        /// calls. The RTUs of all channels go into a single flat Rtus list in channel order, and a
        /// channel whose call returns null adds nothing.
        /// </summary>
        public override async Task HandleAsync(CancellationToken ct)
        {
            var channels = await _infr.OikDataApi.GetTmTreeChannels();

            foreach (var channel in channels)
            {
                var rtus = await _infr.OikDataApi.GetTmTreeRtus(channel.ChannelId);

                if (rtus != null)
                {
                    Response.Rtus.AddRange(rtus.Adapt<List<TmRtuDto>>());
                }
            }

            // Channels are mapped from the same list that drove the loop, so every channel in the
            // response had its RTUs queried.
            Response.Channels.AddRange(channels.Adapt<List<TmChannelDto>>());
        }
    }


    /// <summary>
    /// Телеметрия. Перечень каналов
    /// </summary>
    public class TmChannelsEndpoint : OikEndpointWithoutRequest<TmChannelsResponse>
    {
        private readonly IUserInfrastructure _infr;

        public TmChannelsEndpoint(IUserInfrastructure infr)
        {
            _infr = infr;
        }

        public override void Configure()
        {
            Configure(new TmChannelsData());
        }

        public override async Task HandleAsync(CancellationToken ct)
        {
            // A single call with no request parameters; each returned channel is mapped straight
            // into the response.
            var channels = await _infr.OikDataApi.GetTmTreeChannels();
            Response.Channels.AddRange(channels.Adapt<List<TmChannelDto>>());
        }
    }


    /// <summary>
    /// Телеметрия. Перечень УСПД
    /// </summary>
    public class TmRtusEndpoint : OikEndpoint<TmRtusRequest, TmRtusResponse>
    {
        private readonly IUserInfrastructure _infr;

        public TmRtusEndpoint(IUserInfrastructure infr)
        {
            _infr = infr;
        }

        public override void Configure()
        {
            Configure(new TmRtusData());
        }

        public override async Task HandleAsync(TmRtusRequest request, CancellationToken ct)
        {
            var channelName = await _infr.OikDataApi.GetChannelName(request.ChannelId);
            // As in the combined endpoint, a channel with no device list gives an empty list.
            var rtus = await _infr.OikDataApi.GetTmTreeRtus(request.ChannelId);

            Response.ChannelName = channelName;
            if (rtus != null)
            {
                Response.Rtus.AddRange(rtus.Adapt<List<TmRtuDto>>());
            }
        }

        public class RequestValidator : Validator<TmRtusRequest>
        {
            public RequestValidator()
            {
                // Unlike the per-RTU endpoints, only the channel id is checked, with the same
                // 0–254 range.
                RuleFor(q => q.ChannelId).InclusiveBetween(0, 254);
            }
        }
    }
}
