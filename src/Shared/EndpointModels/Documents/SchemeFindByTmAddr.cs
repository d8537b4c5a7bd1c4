/*
 * Describes GET api/documents/scheme-find-by-tm-addr. It returns the schemes found for one
 * telemetry address, each with a Guid, a name and optional user and group ids.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Documents;

/// <summary>Exactly one address is used: Status, else Analog, else Accum ("ch:rtu:point").</summary>
public class SchemeFindByTmAddrRequest : EndpointRequest
{
    /// <summary>
    /// All three addresses start empty. Given the order above, a set Status hides any Analog or
    /// Accum sent with it, so clear it when searching by another kind of address.
    /// </summary>
    public string Status { get; set; } = string.Empty;

    public string Analog { get; set; } = string.Empty;

    public string Accum { get; set; } = string.Empty;
}

public class SchemeFindByTmAddrResponse : EndpointResponse
{
    public List<Dto> Schemes { get; set; } = [];

    public class Dto
    {
        public Guid Id { get; set; }

        public string Name { get; set; } = string.Empty;

        public int? UserId { get; set; }

        public int? GroupId { get; set; }
    }
}

public class SchemeFindByTmAddrData : EndpointData<SchemeFindByTmAddrRequest, SchemeFindByTmAddrResponse>
{
    public SchemeFindByTmAddrData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/documents/scheme-find-by-tm-addr";
    }
}
