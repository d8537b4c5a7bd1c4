/*
 * Describes the GET endpoint api/tm/analog-classes, which takes no request and returns analog
 * classes as Id and Name pairs.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Tm;

public class TmAnalogClassesResponse : EndpointResponse
{
    public List<Dto> Classes { get; set; } = [];

    public class Dto
    {
        public int Id { get; set; }

        public string Name { get; set; } = string.Empty;
    }
}

public class TmAnalogClassesData : EndpointWithoutRequestData<TmAnalogClassesResponse>
{
    public TmAnalogClassesData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/tm/analog-classes";
    }
}
