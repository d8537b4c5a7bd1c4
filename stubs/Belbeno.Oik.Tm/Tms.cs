// Replacement of the outside TM client library: plain stand-in of the TM server's client API (sign-in, cids, SQL redirector).
using System.Collections.Concurrent;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Tm;

/// <summary>Called by the TM server on connection events.</summary>
public delegate void TmCallback(int cid);

public static class Tms
{
    public static readonly TmCallback EmptyTmCallbackDelegate = _ => { };

    private const string SqlPortVariable = "OIK_SQL_PORT";

    [ThreadStatic] private static string? _threadUserName;
    [ThreadStatic] private static string? _threadPassword;

    private static int _lastCid;
    private static readonly ConcurrentDictionary<int, TmsConnection> Connections = new();
    private static readonly ConcurrentDictionary<(int cid, TmType type, string name), TmsNamedTagSet> NamedSets = new();

    /// <summary>Credentials the following Connect calls on this thread sign in with.</summary>
    public static void SetUserCredentialsForThread(string username, string password)
    {
        _threadUserName = username;
        _threadPassword = password;
    }

    /// <summary>
    /// Connects to "{host}/{server}" (host "." or "localhost"; server the TM or RB name of tms.json) with this
    /// thread's credentials. Always returns a fresh positive cid; check it with <see cref="IsConnected"/>.
    /// </summary>
    public static int Connect(string? host, string connectionString, string appName, TmCallback? callback = null)
    {
        var cid = Interlocked.Increment(ref _lastCid);
        Connections[cid] = Open(host, connectionString, appName);
        return cid;
    }

    private static TmsConnection Open(string? host, string connectionString, string appName)
    {
        var slash = connectionString.LastIndexOf('/');
        var targetHost = slash >= 0 ? connectionString[..slash] : host ?? string.Empty;
        var serverName = slash >= 0 ? connectionString[(slash + 1)..] : connectionString;

        if (!string.Equals(targetHost, ".", StringComparison.Ordinal) &&
            !string.Equals(targetHost, "localhost", StringComparison.OrdinalIgnoreCase))
            return TmsConnection.Failed(appName, $"Сервер недоступен: {targetHost}");

        var config = TmsConfig.Current;
        bool isRb;
        if (serverName == config.Tm)
            isRb = false;
        else if (serverName == config.Rb)
            isRb = true;
        else
            return TmsConnection.Failed(appName, $"Сервер {serverName} не найден");

        var user = config.FindUser(_threadUserName, _threadPassword);
        if (user == null)
            return TmsConnection.Failed(appName, "Неверное имя пользователя или пароль");

        return new TmsConnection(appName, serverName, isRb, user, null);
    }

    public static bool IsConnected(int cid) => Connections.TryGetValue(cid, out var c) && c.IsConnected;

    /// <summary>Why the cid is not connected; empty for a connected cid.</summary>
    public static string GetConnectionErrorText(int cid) =>
        Connections.TryGetValue(cid, out var c) ? c.ErrorText ?? string.Empty : "Соединение не найдено";

    public static void Disconnect(int cid)
    {
        Connections.TryRemove(cid, out _);
        foreach (var key in NamedSets.Keys.Where(k => k.cid == cid))
            NamedSets.TryRemove(key, out _);
    }

    /// <summary>Disconnects both cids of a user connection.</summary>
    public static void Terminate(int tmCid, int rbCid)
    {
        Disconnect(tmCid);
        Disconnect(rbCid);
    }

    public static TmSecurityAccessFlags GetSecurityAccessFlags(int cid) =>
        GetUser(cid)?.GetAccessFlags() ?? TmSecurityAccessFlags.None;

    /// <summary>
    /// The connection's user; null when the user has no additional rights set (or the cid is not connected).
    /// The stand-in has one TM server, so <paramref name="tmServerName"/> selects nothing.
    /// </summary>
    public static TmUserInfo? GetUserInfo(int cid, string tmServerName) => GetUser(cid)?.GetUserInfo();

    public static TmServerFeatures GetTmServerFeatures(int cid) =>
        new(Connections.TryGetValue(cid, out var c) && c.IsConnected ? c.ServerName : string.Empty);

    /// <summary>PostgreSQL port for a connected RB cid (env OIK_SQL_PORT, else tms.json); 0 for any other cid.</summary>
    public static int OpenSqlRedirector(int rbCid)
    {
        if (!Connections.TryGetValue(rbCid, out var c) || !c.IsConnected || !c.IsRb)
            return 0;
        var env = Environment.GetEnvironmentVariable(SqlPortVariable);
        return int.TryParse(env, out var port) && port is > 0 and <= 65535 ? port : TmsConfig.Current.SqlPort;
    }

    public static void DeleteTmTagNamedSet(int cid, TmType type, string name) => NamedSets.TryRemove((cid, type, name), out _);

    public static void PrintDebug(string message) => Console.WriteLine($"[Tms] {DateTime.Now:HH:mm:ss} {message}");

    /// <summary>Creates (or replaces) a named tag set of a cid.</summary>
    internal static TmsNamedTagSet SetTmTagNamedSet(int cid, TmType type, string name, IEnumerable<TmAddr> addrs) =>
        NamedSets[(cid, type, name)] = new TmsNamedTagSet([.. addrs]);

    internal static TmsNamedTagSet? GetTmTagNamedSet(int cid, TmType type, string name) =>
        NamedSets.TryGetValue((cid, type, name), out var set) ? set : null;

    internal static TmsUserEntry? GetUser(int cid) =>
        Connections.TryGetValue(cid, out var c) && c.IsConnected ? c.User : null;

    private sealed record TmsConnection(string AppName, string ServerName, bool IsRb, TmsUserEntry? User, string? ErrorText)
    {
        public bool IsConnected => User != null;

        public static TmsConnection Failed(string appName, string reason) => new(appName, string.Empty, false, null, reason);
    }
}

/// <summary>A named tag set kept for a cid: the addresses of its tags and what its last fetch gave.</summary>
internal sealed class TmsNamedTagSet(IReadOnlyList<TmAddr> addrs)
{
    public IReadOnlyList<TmAddr> Addrs { get; } = addrs;

    /// <summary>Per tma, the value, flags and change time the last fetch of the set gave (lock it to use it).</summary>
    public Dictionary<int, (float Value, TmFlags Flags, DateTime? ChangeTime)> Sent { get; } = [];
}
