/*
 * Describes GET api/documents/scheme-permitted-grounds, which lists the permitted grounds on a
 * scheme. Each ground has a Tob scheme, type and object triple, a scale, a position, and X and Y
 * offsets.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Documents;

public class SchemePermittedGroundsRequest : EndpointRequest
{
    public Guid Id { get; set; }

    /// <summary>Above 0: also the grounds bound to the parent schemes.</summary>
    public int? UsesParentBindings { get; set; }
}

public class SchemePermittedGroundsResponse : EndpointResponse
{
    public List<Dto> PermittedGrounds { get; set; } = [];

    public class Dto
    {
        public int TobScheme { get; set; }

        public int TobType { get; set; }

        public int TobObject { get; set; }

        public double Scale { get; set; }

        public int Position { get; set; }

        public double OffsetX { get; set; }

        public double OffsetY { get; set; }
    }
}

public class SchemePermittedGroundsData : EndpointData<SchemePermittedGroundsRequest, SchemePermittedGroundsResponse>
{
    public SchemePermittedGroundsData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/documents/scheme-permitted-grounds";
    }
}
