/*
 * Tracks one client connection: its user, address, validity and a concurrent map of named
 * telemetry sets, each stamped with its last add or update time. The connection's last-access time
 * and each set's stamp are kept as ticks, so refreshing them can race with
 * CheckForExpiredTelemetrySets without locks.
 */
using System.Collections.Concurrent;
using System.Net;
using Belbeno.Oik.Web.Interfaces;

namespace Belbeno.Oik.Web.Models;

public class UserConnection : IUserConnection
{
    public bool IsValid { get; }
    public Guid Id { get; }
    public IUserInfrastructure UserInfrastructure { get; }
    public IUserInfo UserInfo { get; }
    public IPAddress IpAddress { get; }
    /// <summary>
    /// Kept as a long of ticks so that Interlocked can read and write it atomically; Read also
    /// keeps the 64-bit value from tearing on 32-bit platforms.
    /// </summary>
    public DateTime LastAccessTime => new(Interlocked.Read(ref _lastAccessTicks));

    private readonly ConcurrentDictionary<string, TelemetrySetData> _telemetrySets = new();
    private long _lastAccessTicks = DateTime.Now.Ticks;


    private UserConnection(bool isValid, Guid id, IUserInfrastructure userInfrastructure,
        IUserInfo? userInfo = null, IPAddress? ipAddress = null)
    {
        this.IsValid = isValid;
        this.Id = id;
        this.UserInfrastructure = userInfrastructure;
        // Missing user info or address fall back to UserInfo.Anonymous and IPAddress.None, so
        // these properties are never null.
        this.UserInfo = userInfo ?? Models.UserInfo.Anonymous;
        this.IpAddress = ipAddress ?? IPAddress.None;
    }

    public void UpdateLastAccessTime()
    {
        Interlocked.Exchange(ref _lastAccessTicks, DateTime.Now.Ticks);
    }

    public static UserConnection Create(IUserInfrastructure infr, IUserInfo userInfo, IPAddress ipAddress) => new(true, Guid.NewGuid(), infr, userInfo, ipAddress);

    public static UserConnection CreateAnonymous(IUserInfrastructure infr) => new(true, Guid.NewGuid(), infr, null, null);

    /// <summary>
    /// Unlike the other factories, this one sets IsValid to false and does not generate a fresh Id.
    /// </summary>
    public static UserConnection CreateInvalid(IUserInfrastructure infr) => new(false, Guid.Empty, infr, null, null);

    /// <summary>
    /// Adding and updating both store the given type with the current ticks, so re-adding a set
    /// also restarts its expiry clock.
    /// </summary>
    public void AddOrUpdateTelemetrySet(string name, int type)
    {
        _telemetrySets.AddOrUpdate(name, new TelemetrySetData(type, DateTime.Now.Ticks), (_, _) =>
        {
            return new TelemetrySetData(type, DateTime.Now.Ticks);
        });
    }

    public void DeleteTelemetrySet(string name)
    {
        _telemetrySets.TryRemove(name, out _);
    }

    public bool HasTelemetrySet(string name)
    {
        return _telemetrySets.ContainsKey(name);
    }

    /// <summary>
    /// Removes and returns sets whose stamp is at least timeout old: with a 5-minute timeout, a set
    /// stamped exactly 5 minutes ago is removed. Keys are copied first so concurrent changes don't
    /// disturb the loop.
    /// </summary>
    public List<(string Name, int Type)> CheckForExpiredTelemetrySets(TimeSpan timeout)
    {
        var now = DateTime.Now.Ticks;
        var removedSets = new List<(string Name, int Type)>();

        foreach (var key in _telemetrySets.Keys.ToArray())
        {
            if (_telemetrySets.TryGetValue(key, out var data) &&
                TimeSpan.FromTicks(now - data.LastAccessTicks) >= timeout)
            {
                // Removes the set only while it still holds the entry read above, so a set refreshed
                // meanwhile stays; only sets this call removed are reported.
                if (_telemetrySets.TryRemove(new KeyValuePair<string, TelemetrySetData>(key, data)))
                {
                    removedSets.Add((key, data.Type));
                }
            }
        }

        return removedSets;
    }
}

public readonly record struct TelemetrySetData(int Type, long LastAccessTicks);
