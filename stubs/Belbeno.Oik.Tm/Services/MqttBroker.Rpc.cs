// Plain stand-in of the message broker (in-process), RPC side: one responder per topic answers the requests sent on it.
using System.Collections.Concurrent;
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Utils;

namespace Belbeno.Oik.Tm.Services;

public static partial class MqttBroker
{
    private static readonly ConcurrentDictionary<MqttKnownTopic, Func<byte[], Task<byte[]>>> Responders = new();

    // The topology stand-in answers its topics as soon as the broker is used.
    static MqttBroker() => TopologyStandIn.Register();

    /// <summary>
    /// Makes <paramref name="responder"/> answer the requests on <paramref name="topic"/> until disposed, when the
    /// responder it replaced (if any) answers again.
    /// </summary>
    public static IDisposable Respond(MqttKnownTopic topic, Func<byte[], Task<byte[]>> responder)
    {
        Responders.TryGetValue(topic, out var previous);
        Responders[topic] = responder;
        return new Registration(() =>
        {
            if (previous == null)
                Responders.TryRemove(new KeyValuePair<MqttKnownTopic, Func<byte[], Task<byte[]>>>(topic, responder));
            else
                Responders.TryUpdate(topic, previous, responder);
        });
    }

    /// <summary>
    /// Hands the request to the topic's responder and waits up to <paramref name="timeoutSeconds"/> for its reply;
    /// without a reply in time (or without a responder) throws TaskCanceledException, as a request no one answers.
    /// </summary>
    internal static async Task<byte[]> InvokeRpcAsync(MqttKnownTopic topic, byte[] payload, int timeoutSeconds)
    {
        Tms.PrintDebug($"MQTT RPC {topic}: {CompressUtil.GetRawOrDecompressedString(payload)}");
        var reply = Responders.TryGetValue(topic, out var responder)
            ? Task.Run(() => responder(payload))
            : new TaskCompletionSource<byte[]>().Task;
        try
        {
            return await reply.WaitAsync(TimeSpan.FromSeconds(timeoutSeconds));
        }
        catch (TimeoutException e)
        {
            throw new TaskCanceledException($"MQTT RPC {topic}: no reply within {timeoutSeconds} s", e);
        }
    }

    private sealed class Registration(Action dispose) : IDisposable
    {
        public void Dispose() => dispose();
    }
}
