/*
 * Describes GET api/documents/scheme-placards, which lists the placards on a scheme. Each placard
 * has a Guid, a type id, a creation time, an operator, an optional index, a comment, a drawing
 * scale, a position, offsets, and the Tob scheme and object it belongs to.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Documents;

public class SchemePlacardsRequest : EndpointRequest
{
    public Guid Id { get; set; }

    /// <summary>Above 0: also the placards bound to the parent schemes.</summary>
    public int? UsesParentBindings { get; set; }
}

public class SchemePlacardsResponse : EndpointResponse
{
    public List<Dto> Placards { get; set; } = [];

    public class Dto
    {
        public Guid Id { get; set; }

        public int TypeId { get; set; }

        public DateTime CreatedTime { get; set; }

        public string Operator { get; set; } = string.Empty;

        public int? Index { get; set; }

        public string Comment { get; set; } = string.Empty;

        public double Scale { get; set; }

        public int Position { get; set; }

        /// <summary>
        /// Same shape as the OffsetX and OffsetY that move-placard sends for a placard Guid.
        /// </summary>
        public double OffsetX { get; set; }

        public double OffsetY { get; set; }

        public int TobScheme { get; set; }

        public int TobObject { get; set; }

        /// <summary>Set only for placards of parent schemes.</summary>
        public string? TypeName { get; set; }
    }
}

public class SchemePlacardsData : EndpointData<SchemePlacardsRequest, SchemePlacardsResponse>
{
    public SchemePlacardsData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/documents/scheme-placards";
    }
}
