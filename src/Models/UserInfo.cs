/*
 * Holds a user's id, group, name, category and permission flags, with a shared anonymous instance,
 * and decides access by combining those flags with an optional SecurityConfig. CanReadDocument
 * builds on Can to decide whether a document is visible through its owner, its group or the
 * general view right.
 */
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.Models;

public class UserInfo : IUserInfo
{
    public static readonly UserInfo Anonymous = new();

    public int Id { get; }
    public int GroupId { get; }
    public string Name { get; }
    public string Category { get; }
    public UserPermissions Permissions { get; }

    /// <summary>
    /// Any negative id counts as anonymous; the constructor sets -1 when no TM user info is given.
    /// </summary>
    public bool IsAnonymous => Id < 0;

    public UserInfo(TmUserInfo? tmUserInfo = null, UserPermissions permissions = UserPermissions.None)
    {
        this.Id = tmUserInfo?.Id ?? -1;
        this.GroupId = tmUserInfo?.GroupId ?? -1;
        this.Name = tmUserInfo?.Name ?? string.Empty;
        this.Category = tmUserInfo?.Category ?? string.Empty;
        this.Permissions = permissions;
    }

    /// <summary>
    /// Command-type rights need a named user, a non-null config with anonymous access off and
    /// commands on, plus the flag, and Telecontrol also needs AllowTelecontrol. Anonymous users
    /// pass ViewDocuments and unlisted permissions without any flag, but never the restricted or
    /// department views.
    /// </summary>
    public bool Can(UserPermissions permission, SecurityConfig? securityConfig)
    {
        switch (permission)
        {
            case UserPermissions.Command or UserPermissions.Replacement or UserPermissions.Alarm:
                return !IsAnonymous && securityConfig is { AllowAnonymous: false } && securityConfig.AllowCommands && Permissions.HasFlag(permission);
            case UserPermissions.Controller or UserPermissions.ProtectionAutomation:
                return !IsAnonymous && securityConfig is { AllowAnonymous: false, AllowCommands: true } && Permissions.HasFlag(permission);
            case UserPermissions.Telecontrol:
                return !IsAnonymous && securityConfig is { AllowAnonymous: false, AllowCommands: true, AllowTelecontrol: true } && Permissions.HasFlag(permission);
            case UserPermissions.ViewDocuments:
                return IsAnonymous || Permissions.HasFlag(permission);
            case UserPermissions.ViewRestricted or UserPermissions.ViewDepartment:
                return !IsAnonymous && Permissions.HasFlag(permission);
            default:
                return IsAnonymous || Permissions.HasFlag(permission);
        }
    }

    /// <summary>
    /// Order matters: ViewRestricted grants everything. Otherwise an owner id, if set, decides
    /// alone; next, a group id needs ViewDepartment and a matching group; if neither id is set,
    /// ViewDocuments applies.
    /// </summary>
    public bool CanReadDocument(int? docUserId, int? docGroupId, SecurityConfig? securityConfig)
    {
        if (Can(UserPermissions.ViewRestricted, securityConfig))
            return true;
        if (docUserId.HasValue)
            return docUserId.Value == Id;
        if (docGroupId.HasValue)
            return Can(UserPermissions.ViewDepartment, securityConfig) && docGroupId.Value == GroupId;
        return Can(UserPermissions.ViewDocuments, securityConfig);
    }
}
