/*
 * Describes the GET endpoint at api/placards, which takes no request and answers with a list of
 * placards. Each entry is a flat record: its nullable members may be absent, and the others
 * default to zero or an empty string.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Placards;

public class PlacardsResponse : EndpointResponse
{
    public List<Dto> Placards { get; set; } = [];

    public class Dto
    {
        public Guid Id { get; set; }

        public int TypeId { get; set; }

        public DateTime CreatedTime { get; set; }

        public string Operator { get; set; } = string.Empty;

        /// <summary>
        /// Nullable, so a placard may carry no index at all.
        /// </summary>
        public int? Index { get; set; }

        public string Comment { get; set; } = string.Empty;

        public int TobScheme { get; set; }

        public int TobType { get; set; }

        public int TobObject { get; set; }

        public string? TypeName { get; set; }

        public Guid? LocationSchemeId { get; set; }

        public string? LocationScheme { get; set; }

        public string? EquipmentName { get; set; }
    }
}

public class PlacardsData : EndpointWithoutRequestData<PlacardsResponse>
{
    public PlacardsData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/placards";
    }
}
