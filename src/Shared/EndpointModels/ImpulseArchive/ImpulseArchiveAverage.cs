/*
 * Describes GET api/impulse-archive/average, which returns retro points for one analog between an
 * optional start and end time at an integer step.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.ImpulseArchive;

public class ImpulseArchiveAverageRequest : EndpointRequest
{
    public string Analog { get; set; } = string.Empty;

    public DateTime? StartTime { get; set; }

    public DateTime? EndTime { get; set; }

    /// <summary>
    /// Not nullable, so an omitted step binds as 0.
    /// </summary>
    public int Step { get; set; }
}

public class ImpulseArchiveAverageResponse : EndpointResponse
{
    public List<SharedRetroDto> Retro { get; set; } = [];
}

public class ImpulseArchiveAverageData : EndpointData<ImpulseArchiveAverageRequest, ImpulseArchiveAverageResponse>
{
    public ImpulseArchiveAverageData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/impulse-archive/average";
    }
}
