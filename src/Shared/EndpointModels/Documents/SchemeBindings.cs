/*
 * Describes GET api/documents/scheme-bindings, which returns the bindings of a scheme by Guid.
 * Each binding links a Tob scheme, type and object triple to a Tma and TmaType. It also carries a
 * binding type, an optional name and value, and an optional parent triple.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Documents;

public class SchemeBindingsRequest : EndpointRequest
{
    public Guid Id { get; set; }
}

public class SchemeBindingsResponse : EndpointResponse
{
    public List<Dto> Bindings { get; set; } = [];

    public class Dto
    {
        public int BindingType { get; set; }

        public int TobScheme { get; set; }

        public int TobType { get; set; }

        public int TobObject { get; set; }

        public int Tma { get; set; }

        public int TmaType { get; set; }

        public string? Name { get; set; }

        public string? Value { get; set; }

        /// <summary>
        /// The three Parent fields are nullable, so a binding may come without a parent triple.
        /// </summary>
        public int? ParentScheme { get; set; }

        public int? ParentType { get; set; }

        public int? ParentObject { get; set; }
    }
}

public class SchemeBindingsData : EndpointData<SchemeBindingsRequest, SchemeBindingsResponse>
{
    public SchemeBindingsData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/documents/scheme-bindings";
    }
}
