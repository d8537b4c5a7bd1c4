// Plain stand-in of the topology service: answers the broker's topology requests from topology.json (terminal states and traces per equipment id).
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Utils;

namespace Belbeno.Oik.Tm.Services;

/// <summary>
/// Answers the broker's topology-info and topology-trace requests from topology.json beside the
/// program, which is loaded on the first lookup. Requests are read as plain or gzipped UTF-8 JSON,
/// replies are sent as plain UTF-8 JSON, and an unknown equipment id gets empty lists.
/// </summary>
internal static class TopologyStandIn
{
    private static readonly Lazy<Dictionary<Guid, Equipment>> Data = new(Load);

    /// <summary>Registers the answers to TopologyInfo and TopologyTrace; an unknown equipment id gets none.</summary>
    public static void Register()
    {
        MqttBroker.Respond(MqttKnownTopic.TopologyInfo, Answer((MqttTopologyEquipmentTerminalsStatusRequestDto r) =>
            new MqttTopologyEquipmentTerminalsStatusResponseDto { Statuses = Find(r.EquipmentId)?.Terminals ?? [] }));
        MqttBroker.Respond(MqttKnownTopic.TopologyTrace, Answer((MqttTopologyTraceRequestDto r) => new MqttTopologyTraceResponseDto
        {
            Traces = [.. (Find(r.EquipmentId)?.Traces.GetValueOrDefault(r.Type) ?? []).Select(ids => new MqttTopologyTraceDto { EquipmentIds = ids })],
        }));
    }

    private static Func<byte[], Task<byte[]>> Answer<TRequest, TResponse>(Func<TRequest, TResponse> answer) => payload =>
    {
        var request = JsonSerializer.Deserialize<TRequest>(CompressUtil.GetRawOrDecompressedString(payload))!;
        return Task.FromResult(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(answer(request))));
    };

    private static Equipment? Find(Guid id) => Data.Value.GetValueOrDefault(id);

    private static Dictionary<Guid, Equipment> Load()
    {
        var path = Path.Combine(AppContext.BaseDirectory, "topology.json");
        var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true, Converters = { new JsonStringEnumConverter() } };
        return JsonSerializer.Deserialize<TopologyFile>(File.ReadAllText(path), options)?.Equipment ?? [];
    }

    private sealed class TopologyFile
    {
        public Dictionary<Guid, Equipment> Equipment { get; set; } = [];
    }

    private sealed class Equipment
    {
        public List<MqttTopologyTerminalStatus> Terminals { get; set; } = [];
        public Dictionary<MqttTopologyTraceType, List<List<Guid>>> Traces { get; set; } = [];
    }
}
