// Plain stand-in of the message broker (in-process): publish logs topic and payload and hands them to subscribers.
using System.Collections.Concurrent;
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Utils;

namespace Belbeno.Oik.Tm.Services;

public static partial class MqttBroker
{
    private static readonly ConcurrentDictionary<Subscription, byte> Subscriptions = new();

    /// <summary>Calls <paramref name="handler"/> with each payload published on <paramref name="topic"/> until disposed.</summary>
    public static IDisposable Subscribe(MqttKnownTopic topic, Action<byte[]> handler)
    {
        var subscription = new Subscription(topic, handler);
        Subscriptions[subscription] = 0;
        return subscription;
    }

    public static void Publish(MqttKnownTopic topic, byte[] payload)
    {
        Tms.PrintDebug($"MQTT {topic}: {CompressUtil.GetRawOrDecompressedString(payload)}");
        // As with a real broker, a failing subscriber does not fail the publisher.
        foreach (var subscription in Subscriptions.Keys.Where(s => s.Topic == topic))
        {
            try
            {
                subscription.Handler(payload);
            }
            catch (Exception e)
            {
                Tms.PrintDebug($"MQTT {topic}: subscriber failed: {e.Message}");
            }
        }
    }

    private sealed class Subscription(MqttKnownTopic topic, Action<byte[]> handler) : IDisposable
    {
        public MqttKnownTopic Topic => topic;

        public Action<byte[]> Handler => handler;

        public void Dispose() => Subscriptions.TryRemove(this, out _);
    }
}
