/*
 * Describes the GET endpoint api/tm/status-classes, which takes no request and returns status
 * classes as Id and Name pairs, in the same shape as the analog-classes answer.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Tm;

public class TmStatusClassesResponse : EndpointResponse
{
    public List<Dto> Classes { get; set; } = [];

    public class Dto
    {
        public int Id { get; set; }

        public string Name { get; set; } = string.Empty;
    }
}

public class TmStatusClassesData : EndpointWithoutRequestData<TmStatusClassesResponse>
{
    public TmStatusClassesData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/tm/status-classes";
    }
}
