// Replacement of the outside TM client library: message-broker topics and payload DTOs.
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Tm.Dto;

public enum MqttKnownTopic
{
    TopologyInfo,
    TopologyTrace,
    PlacardEditedBroadcast,
    TmTagSetManuallyBackdate,
    TagSetBackdate,
    TmEventNotes,
    UserActionNotes,
}

/// <summary>Base of RPC requests sent through the broker.</summary>
public class MqttRpcRequestDto
{
}

/// <summary>Base of RPC replies read back from the broker.</summary>
public class MqttRpcResponseDto
{
}

public enum MqttTopologyTerminalStatus
{
    Unknown = 0,
    Energized = 1,
    Deenergized = 2,
    Grounded = 3,
}

public enum MqttTopologyTraceType
{
    Connectivity = 0,
    Supply = 1,
    Grounding = 2,
}

public class MqttTopologyEquipmentTerminalsStatusRequestDto : MqttRpcRequestDto
{
    public Guid EquipmentId { get; set; }
}

public class MqttTopologyEquipmentTerminalsStatusResponseDto : MqttRpcResponseDto
{
    public List<MqttTopologyTerminalStatus> Statuses { get; set; } = [];
}

public class MqttTopologyTraceRequestDto : MqttRpcRequestDto
{
    public Guid EquipmentId { get; set; }
    public MqttTopologyTraceType Type { get; set; }
}

public class MqttTopologyTraceDto
{
    public List<Guid> EquipmentIds { get; set; } = [];
}

public class MqttTopologyTraceResponseDto : MqttRpcResponseDto
{
    public List<MqttTopologyTraceDto> Traces { get; set; } = [];
}

public class MqttPlacardEditedDto
{
    public Guid Id { get; set; }
    public DateTime CreatedTime { get; set; }
    public int? Index { get; set; }
    public int? NewIndex { get; set; }
    public int TypeId { get; set; }
    public string TypeName { get; set; } = string.Empty;
    public string Comment { get; set; } = string.Empty;
    public string NewComment { get; set; } = string.Empty;
    public Guid EquipmentId { get; set; }
    public string EquipmentName { get; set; } = string.Empty;
}

public class MqttTmTagSetBackdate
{
    /// <summary><see cref="TmAddr.ToFullTma"/> of the tag.</summary>
    public long TagFullTma { get; set; }
    public string TagName { get; set; } = string.Empty;
    public string? ValueToDisplay { get; set; }
    public DateTime Time { get; set; }
}

public class MqttTmEventNotesDto
{
    public TmEventElix Elix { get; set; } = new();
    public DateTime? EventTime { get; set; }
    public string? Comment { get; set; }
    public DateTime? Time { get; set; }
    public Guid? TagId { get; set; }
    public string? TagName { get; set; }
}

public class MqttUserActionNotesDto
{
    public long Id { get; set; }
    public DateTime? EventTime { get; set; }
    public string? Comment { get; set; }
    public DateTime? Time { get; set; }
    public Guid? TagId { get; set; }
    public string? TagName { get; set; }
}
