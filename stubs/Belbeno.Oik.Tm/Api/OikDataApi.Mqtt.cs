// Replacement of the outside TM client library: data API, the in-process message broker.
using Belbeno.Oik.Tm.Dto;

namespace Belbeno.Oik.Tm.Api;

public partial class OikDataApi
{
    public Task MqttPublish(MqttKnownTopic topic, byte[] payload) => throw new NotImplementedException();

    public Task<byte[]> MqttInvokeRpc(MqttKnownTopic topic, byte[] payload, int timeoutSeconds) =>
        throw new NotImplementedException();
}
