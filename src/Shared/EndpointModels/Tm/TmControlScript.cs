/*
 * Describes the GET endpoint api/tm/control-script, which sends a status string and a
 * TmTelecontrolCommand. It returns whether the script as a whole is met, plus each condition's
 * text with its own met flag.
 */
using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.Shared.EndpointModels.Tm;

public class TmControlScriptRequest : EndpointRequest
{
    public string Status { get; set; } = string.Empty;

    public TmTelecontrolCommand Command { get; set; }
}

public class TmControlScriptResponse : EndpointResponse
{
    public bool IsScriptMet { get; set; }

    public List<Dto> Conditions { get; set; } = [];

    public class Dto
    {
        public bool IsConditionMet { get; set; }

        public string Text { get; set; } = string.Empty;
    }
}

public class TmControlScriptData : EndpointData<TmControlScriptRequest, TmControlScriptResponse>
{
    public TmControlScriptData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/tm/control-script";
    }
}
