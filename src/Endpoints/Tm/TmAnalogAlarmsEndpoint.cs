/*
 * Returns the alarms configured for one analog point. The request's address string is parsed as an
 * analog address, its alarms are fetched through the user's data API, and each alarm is mapped to
 * a DTO in the response list. The nested validator rejects a null or empty address before the
 * handler runs.
 */
using FastEndpoints;
using FluentValidation;
using Belbeno.Oik.Tm;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Resources;
using Belbeno.Oik.Web.Shared.EndpointModels.Tm;
using Mapster;

namespace Belbeno.Oik.Web.Endpoints.Tm
{
    public class TmAnalogAlarmsEndpoint : OikEndpoint<TmAnalogAlarmsRequest, TmAnalogAlarmsResponse>
    {
        private readonly IUserInfrastructure _infr;

        public TmAnalogAlarmsEndpoint(IUserInfrastructure infr)
        {
            _infr = infr;
        }

        public override void Configure()
            => Configure(new TmAnalogAlarmsData());

        public override async Task HandleAsync(TmAnalogAlarmsRequest request, CancellationToken ct)
        {
            // ThrowError ends the request with a validation failure on Analog, so no data call is
            // made for an unparsable address.
            if (!TmAddr.TryParse(request.Analog, out var addr, TmType.Analog))
                ThrowError(r => r.Analog, L.ValidationError_InvalidTmAddrNoDetails);

            var analog = new TmAnalog(addr);

            var alarms = await _infr.OikDataApi.GetAnalogAlarms(analog);

            Response.TmAlarms.AddRange(alarms.Select(ToDto));
        }

        private TmAnalogAlarmsResponse.TmAlarmDto ToDto(TmAlarm alarm)
        {
            var dto = alarm.Adapt<TmAnalogAlarmsResponse.TmAlarmDto>();

            // On top of the Mapster field copy, Max alarms show their threshold name as the
            // expression. MinStart, MaxStart and MinStop alarms expose only its first character as
            // the compare sign.
            if (alarm.Type == TmAlarmType.Max)
                dto.Expression = alarm.ThresholdName;

            if (alarm.Type is TmAlarmType.MinStart or TmAlarmType.MaxStart or TmAlarmType.MinStop)
                dto.CompareSign = alarm.ThresholdName[..1];

            return dto;
        }

        public class RequestValidator : Validator<TmAnalogAlarmsRequest>
        {
            public RequestValidator()
            {
                RuleFor(q => q.Analog).NotNull().NotEmpty();
            }
        }
    }
}
