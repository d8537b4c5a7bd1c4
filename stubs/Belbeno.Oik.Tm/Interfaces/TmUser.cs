// Replacement of the outside TM client library: user info, server features and server info.
namespace Belbeno.Oik.Tm.Interfaces;

/// <summary>A TM user with the additional rights set for him.</summary>
public class TmUserInfo
{
    private readonly HashSet<TmUserPermissions> _rights;

    internal TmUserInfo(int id, int groupId, string name, string category, IEnumerable<TmUserPermissions> rights)
    {
        Id = id;
        GroupId = groupId;
        Name = name;
        Category = category;
        _rights = [.. rights];
    }

    public int Id { get; }
    public int GroupId { get; }
    public string Name { get; }
    public string Category { get; }

    public bool HasAccess(TmUserPermissions permission) => _rights.Contains(permission);
}

/// <summary>What the TM server a connection reached offers.</summary>
public class TmServerFeatures
{
    internal TmServerFeatures(string serverName)
    {
        ServerName = serverName;
    }

    public string ServerName { get; }
}

/// <summary>
/// Server description, e.g. "Stand-in TM server, version 1.0, built 05.03.2024 14:07" (type, version, build date).
/// </summary>
public class TmServerInfo
{
    public string Name { get; internal set; } = string.Empty;
    public string Description { get; internal set; } = string.Empty;
}
