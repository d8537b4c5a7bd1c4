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

    public Task<byte[]> MqttInvokeRpc(MqttKnownTopic topic, byte[] payload, int timeoutSeconds) =>
        throw new NotImplementedException();
}
