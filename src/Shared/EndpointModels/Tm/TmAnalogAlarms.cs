/*
 * Describes the GET endpoint api/tm/analog-alarms, which sends one analog as a string and returns
 * its alarms. Each alarm has a name, an integer type, a float value, an active flag and optional
 * text fields.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Tm;

public class TmAnalogAlarmsRequest : EndpointRequest
{
    public string Analog { get; set; } = string.Empty;
}

public class TmAnalogAlarmsResponse : EndpointResponse
{
    public List<TmAlarmDto> TmAlarms { get; set; } = [];

    public class TmAlarmDto
    {
        public string Name { get; set; } = string.Empty;

        public int Type { get; set; }

        public float Value { get; set; }

        public bool IsActive { get; set; }

        /// <summary>
        /// Expression and CompareSign are both nullable, so an alarm may come without them.
        /// </summary>
        public string? Expression { get; set; }

        public string? CompareSign { get; set; }
    }
}

public class TmAnalogAlarmsData : EndpointData<TmAnalogAlarmsRequest, TmAnalogAlarmsResponse>
{
    public TmAnalogAlarmsData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/tm/analog-alarms";
    }
}
