/*
 * Describes the GET endpoint api/tm/regulate-script, which sends one analog as a string. It
 * returns whether the script is met, plus each condition's text and met flag, in the same shape as
 * the control-script answer.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Tm;

public class TmRegulateScriptRequest : EndpointRequest
{
    public string Analog { get; set; } = string.Empty;
}

public class TmRegulateScriptResponse : EndpointResponse
{
    public bool IsScriptMet { get; set; }

    public List<Dto> Conditions { get; set; } = [];

    public class Dto
    {
        public bool IsConditionMet { get; set; }

        public string Text { get; set; } = string.Empty;
    }
}

public class TmRegulateScriptData : EndpointData<TmRegulateScriptRequest, TmRegulateScriptResponse>
{
    public TmRegulateScriptData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/tm/regulate-script";
    }
}
