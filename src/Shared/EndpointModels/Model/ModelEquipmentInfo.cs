/*
 * Describes GET api/model/equipment-info, which looks up several pieces of equipment in one call.
 * For each it returns a name, a Tob scheme, type and object triple, and a status address and name.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Model;

public class ModelEquipmentInfoRequest : EndpointRequest
{
    /// <summary>Comma-separated equipment ids (GUIDs).</summary>
    public string Ids { get; set; } = string.Empty;
}

/// <summary>One entry per requested id, in request order; unknown ids give empty entries.</summary>
public class ModelEquipmentInfoResponse : EndpointResponse
{
    /// <summary>
    /// Info[i] answers the i-th id in Ids. Every Dto field is nullable, so an unknown id leaves all
    /// of its fields null.
    /// </summary>
    public List<Dto> Info { get; set; } = [];

    public class Dto
    {
        public string? Name { get; set; }

        public int? TobScheme { get; set; }

        public int? TobType { get; set; }

        public int? TobObject { get; set; }

        public string? TmStatusAddr { get; set; }

        public string? TmStatusName { get; set; }
    }
}

public class ModelEquipmentInfoData : EndpointData<ModelEquipmentInfoRequest, ModelEquipmentInfoResponse>
{
    public ModelEquipmentInfoData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/model/equipment-info";
    }
}
