/*
 * Describes GET api/impulse-archive/instant, which returns retro points for one analog between an
 * optional start and end time.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.ImpulseArchive;

public class ImpulseArchiveInstantRequest : EndpointRequest
{
    /// <summary>
    /// This request has no Step, unlike the average and slice requests.
    /// </summary>
    public string Analog { get; set; } = string.Empty;

    public DateTime? StartTime { get; set; }

    public DateTime? EndTime { get; set; }
}

public class ImpulseArchiveInstantResponse : EndpointResponse
{
    public List<SharedRetroDto> Retro { get; set; } = [];
}

public class ImpulseArchiveInstantData : EndpointData<ImpulseArchiveInstantRequest, ImpulseArchiveInstantResponse>
{
    public ImpulseArchiveInstantData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/impulse-archive/instant";
    }
}
