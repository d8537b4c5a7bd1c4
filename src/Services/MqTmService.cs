/*
 * Sends objects as JSON over MQTT through the OIK data API. Plain publishes send UTF-8 JSON, while
 * the efficient variants pass the JSON through CompressUtil, which may compress it. RPC calls send
 * a request the same way and decode the reply whether it arrives compressed or raw. Publishing
 * goes through the user infrastructure, and RPC goes through the common one.
 */
using System.Text;
using System.Text.Json;
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Utils;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Resources;

namespace Belbeno.Oik.Web.Services;

public class MqTmService : IMqService
{
    private readonly IUserInfrastructure _userInfr;
    private readonly ICommonInfrastructure _commonInfr;

    public MqTmService(IUserInfrastructure userInfr, ICommonInfrastructure commonInfr)
    {
        _userInfr = userInfr;
        _commonInfr = commonInfr;
    }

    public async Task Publish(MqttKnownTopic topic, object dto)
    {
        await _userInfr.OikDataApi.MqttPublish(topic, SerializePayload(dto));
    }

    public async Task PublishEfficiently(MqttKnownTopic topic, object dto)
    {
        await _userInfr.OikDataApi.MqttPublish(topic, SerializePayloadEfficiently(dto));
    }

    public async Task<T?> InvokeRpc<T>(MqttKnownTopic topic, MqttRpcRequestDto requestDto) where T : MqttRpcResponseDto
    {
        try
        {
            var responseDto = DeserializePayload<T>(await _commonInfr.OikDataApi.MqttInvokeRpc(topic, SerializePayloadEfficiently(requestDto), 5));
            // A reply that deserializes to null, such as the JSON text null, becomes a localized
            // error instead of a null result.
            if (responseDto == null)
                throw new Exception(L.Rpc_ErrorNull);
            return responseDto;
        }
        catch (TaskCanceledException)
        {
            // Only cancellation is translated into a timeout message; other exceptions, including
            // the null-reply error above, propagate unchanged.
            throw new Exception(L.Rpc_ErrorTimeout);
        }
    }

    private static byte[] SerializePayload(object dto) => Encoding.UTF8.GetBytes(JsonSerializer.Serialize(dto));
    private static byte[] SerializePayloadEfficiently(object dto) => CompressUtil.CompressWhenEfficient(JsonSerializer.Serialize(dto));
    /// <summary>
    /// The null-forgiving operator only silences the compiler, so callers other than InvokeRpc must
    /// check for null themselves.
    /// </summary>
    private static T DeserializePayload<T>(byte[] payload) => JsonSerializer.Deserialize<T>(CompressUtil.GetRawOrDecompressedString(payload))!;
}
