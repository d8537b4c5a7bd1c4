// Replacement of the outside TM client library: the stand-in TM server's settings and users, read from tms.json.
using System.Text.Json;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Tm;

/// <summary>
/// Reads tms.json beside the program on the first use of Current, with case-insensitive property
/// names and comments skipped. It throws when the file is missing or deserializes to null, and a
/// user is found only by an exact name and password match.
/// </summary>
internal sealed class TmsConfig
{
    public const string FileName = "tms.json";

    private static readonly Lazy<TmsConfig> Instance = new(Load);

    public static TmsConfig Current => Instance.Value;

    /// <summary>Name of the TM server.</summary>
    public string Tm { get; set; } = "TMS";
    /// <summary>Name of the RB (archive/SQL) server.</summary>
    public string Rb { get; set; } = "RBS";
    public int SqlPort { get; set; } = 55432;
    public string TelecontrolPassword { get; set; } = string.Empty;
    public List<TmsUserEntry> Users { get; set; } = [];

    public TmsUserEntry? FindUser(string? name, string? password) =>
        Users.FirstOrDefault(u => u.Name == name && u.Password == password);

    private static TmsConfig Load()
    {
        var path = Path.Combine(AppContext.BaseDirectory, FileName);
        if (!File.Exists(path))
            throw new FileNotFoundException($"The stand-in TM server's settings are missing: {path}", path);

        var options = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
        };
        return JsonSerializer.Deserialize<TmsConfig>(File.ReadAllText(path), options)
               ?? throw new InvalidDataException($"{path} is empty.");
    }
}

internal sealed class TmsUserEntry
{
    public string Name { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
    public int Id { get; set; }
    public int GroupId { get; set; }
    public string Category { get; set; } = string.Empty;
    /// <summary>Names of <see cref="TmSecurityAccessFlags"/>.</summary>
    public List<string> AccessFlags { get; set; } = [];
    /// <summary>Names of <see cref="TmUserPermissions"/>; null means no additional rights are set.</summary>
    public List<string>? Rights { get; set; }

    public TmSecurityAccessFlags GetAccessFlags() =>
        AccessFlags.Aggregate(TmSecurityAccessFlags.None, (all, name) => all | Enum.Parse<TmSecurityAccessFlags>(name));

    public TmUserInfo? GetUserInfo() =>
        Rights == null ? null : new TmUserInfo(Id, GroupId, Name, Category, Rights.Select(Enum.Parse<TmUserPermissions>));
}
