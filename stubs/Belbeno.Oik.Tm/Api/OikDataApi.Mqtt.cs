// Replacement of the outside TM client library: data API, the in-process message broker.
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Services;

namespace Belbeno.Oik.Tm.Api;

public partial class OikDataApi
{
    public Task MqttPublish(MqttKnownTopic topic, byte[] payload)
    {
        MqttBroker.Publish(topic, payload);
        return Task.CompletedTask;
    }

    /// <summary>The reply of the topic's responder; none within <paramref name="timeoutSeconds"/>: TaskCanceledException.</summary>
    public Task<byte[]> MqttInvokeRpc(MqttKnownTopic topic, byte[] payload, int timeoutSeconds) =>
        MqttBroker.InvokeRpcAsync(topic, payload, timeoutSeconds);
}
