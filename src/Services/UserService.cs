/*
 * Authenticates web users against the server and keeps one live connection set per logged-in user.
 * Login opens a Tm connection, an Rb connection and an SQL redirector port, derives permission
 * bits, stores a UserConnection under its Guid and returns a token carrying that Guid.
 * GetCurrentUserConnection maps each request back to the stored connection through the token's
 * connId claim, or falls back to a shared invalid or anonymous connection. As a background service
 * it sweeps every 30 seconds, dropping connections idle for over 5 minutes and deleting expired
 * telemetry named sets.
 */
using System.Collections.Concurrent;
using System.Security.Claims;
using Belbeno.Oik.Tm;
using Belbeno.Oik.Tm.Api;
using Belbeno.Oik.Tm.Helpers;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Models;
using Belbeno.Oik.Web.Resources;
using Belbeno.Oik.Web.Shared.Models;
using Belbeno.Oik.Web.Util;

namespace Belbeno.Oik.Web.Services;

public class UserService : BackgroundService, IUserService
{
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly OikConfig _oikConfig;
    private readonly ICommonInfrastructure _infr;
    private readonly SecurityConfig _securityConfig;
    /// <summary>
    /// Shared fallbacks built once: every failed lookup returns the same invalid instance, and
    /// anonymous mode gives all requests the same anonymous connection.
    /// </summary>
    private readonly IUserConnection _invalidUserConnection;
    private readonly IUserConnection _anonymousUserConnection;
    /// <summary>
    /// Keyed by the Guid that Login puts in the token's connId claim; entries are removed only by
    /// the idle sweep.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, UserConnection> _userConnections = new();

    public UserService(
        OikConfig config,
        SecurityConfig securityConfig,
        IHttpContextAccessor httpContextAccessor,
        ICommonInfrastructure infr)
    {
        _oikConfig = config;
        _securityConfig = securityConfig;
        _httpContextAccessor = httpContextAccessor;
        _infr = infr;
        // The cast throws InvalidCastException if the injected infrastructure does not also
        // implement IUserInfrastructure.
        _invalidUserConnection = UserConnection.CreateInvalid((IUserInfrastructure)_infr);
        _anonymousUserConnection = UserConnection.CreateAnonymous((IUserInfrastructure)_infr);
    }

    public LoginResult Login(string username, string password)
    {
        var appName = "Web/" + username;
        // Credentials are set on the current thread before either Connect call, and Login runs
        // synchronously, so both connects happen on this thread.
        Tms.SetUserCredentialsForThread(username, password);

        var tmCid = Tms.Connect(null, TmWorker.CreateTmConnectionString(_oikConfig), appName);
        // Each failure exit disconnects every connection id obtained so far before returning the
        // error.
        if (!Tms.IsConnected(tmCid))
        {
            var errorText = Tms.GetConnectionErrorText(tmCid);
            Tms.Disconnect(tmCid);
            return LoginResult.Error(errorText);
        }

        var accessFlags = Tms.GetSecurityAccessFlags(tmCid);
        var tmUserInfo = Tms.GetUserInfo(tmCid, _oikConfig.Tm);
        // A null user info refuses the login even though the Tm connection itself succeeded.
        if (tmUserInfo == null)
        {
            Tms.Disconnect(tmCid);
            return LoginResult.Error(L.OikError_AdditionalRightsNotSet);
        }

        var rbCid = Tms.Connect(null, TmWorker.CreateRbConnectionString(_oikConfig), appName, Tms.EmptyTmCallbackDelegate);
        if (!Tms.IsConnected(rbCid))
        {
            var errorText = Tms.GetConnectionErrorText(rbCid);
            Tms.Disconnect(tmCid);
            Tms.Disconnect(rbCid);
            return LoginResult.Error(errorText);
        }

        var rbPort = Tms.OpenSqlRedirector(rbCid);
        // A port of 0 counts as failure to open the redirector, so both connections are closed.
        if (rbPort == 0)
        {
            Tms.Disconnect(tmCid);
            Tms.Disconnect(rbCid);
            return LoginResult.Error(L.OikError_NoSqlRedirector);
        }

        var serverFeatures = Tms.GetTmServerFeatures(tmCid);
        var userPermissions = PrepareUserPermissions(accessFlags, tmUserInfo);
        var uc = CreateNewUserConnection(tmCid, rbCid, rbPort, tmUserInfo, serverFeatures, userPermissions);
        _userConnections.TryAdd(uc.Id, uc);
        // The token carries only the connection id and the permission bits, not the credentials.
        var identity = CreateUserIdentity(uc.Id, userPermissions);
        var token = AuthorizationUtil.GenerateToken(identity);
        return LoginResult.Ok(token);
    }

    /// <summary>
    /// Three groups: God, AdminMode and AdminPrivilege come from the access flags alone;
    /// WriteAccess, AnalogEdit and TcAccess need both a flag and the matching user right; the rest
    /// come from user rights alone. For example, a user with the Command flag but without the
    /// TcAccess right gets no TcAccess bit.
    /// </summary>
    private static UserPermissions PrepareUserPermissions(TmSecurityAccessFlags accessFlags, TmUserInfo tmUserInfo)
    {
        var userPermissions = UserPermissions.None;

        if (accessFlags.HasFlag(TmSecurityAccessFlags.God))
            userPermissions |= UserPermissions.God;
        if (accessFlags.HasFlag(TmSecurityAccessFlags.AdminMode))
            userPermissions |= UserPermissions.AdminMode;
        if (accessFlags.HasFlag(TmSecurityAccessFlags.AdminPrivilege))
            userPermissions |= UserPermissions.AdminPrivilege;

        if (tmUserInfo.HasAccess(TmUserPermissions.ProgressViewer))
            userPermissions |= UserPermissions.ProgressViewer;
        if (accessFlags.HasFlag(TmSecurityAccessFlags.WriteAccess) &&
            tmUserInfo.HasAccess(TmUserPermissions.WriteAccess))
            userPermissions |= UserPermissions.WriteAccess;
        if (accessFlags.HasFlag(TmSecurityAccessFlags.ManualData) &&
            tmUserInfo.HasAccess(TmUserPermissions.AnalogEdit))
            userPermissions |= UserPermissions.AnalogEdit;
        if (accessFlags.HasFlag(TmSecurityAccessFlags.Command) &&
            tmUserInfo.HasAccess(TmUserPermissions.TcAccess))
            userPermissions |= UserPermissions.TcAccess;
        if (tmUserInfo.HasAccess(TmUserPermissions.OikManual))
            userPermissions |= UserPermissions.OikManual;
        if (tmUserInfo.HasAccess(TmUserPermissions.OikHelp))
            userPermissions |= UserPermissions.OikHelp;
        if (tmUserInfo.HasAccess(TmUserPermissions.AllowReports))
            userPermissions |= UserPermissions.AllowReports;
        if (tmUserInfo.HasAccess(TmUserPermissions.AllowScripts))
            userPermissions |= UserPermissions.AllowScripts;
        if (tmUserInfo.HasAccess(TmUserPermissions.AllowOikData))
            userPermissions |= UserPermissions.AllowOikData;

        return userPermissions;
    }

    private static ClaimsIdentity CreateUserIdentity(Guid connectionId, UserPermissions userPermissions)
    {
        var claims = new List<Claim>
        {
            new("connId", connectionId.ToString()),
            new("permissions", ((ulong)userPermissions).ToString())
        };
        // A non-empty authentication type makes the identity report IsAuthenticated as true.
        return new ClaimsIdentity(claims, "Token");
    }

    public IUserConnection GetCurrentUserConnection()
    {
        var httpContext = _httpContextAccessor.HttpContext;
        if (httpContext == null)
        {
            return _invalidUserConnection;
        }

        // Anonymous mode, or a shared infrastructure whose TmCid is 0, skips the token checks and
        // hands every request the one anonymous connection.
        if (_securityConfig.AllowAnonymous || _infr.TmCid == 0)
        {
            return _anonymousUserConnection;
        }

        // A missing claim, a claim that is not a Guid, or a connection already removed by the idle
        // sweep all lead to the invalid connection, even while the token itself is still accepted.
        if (httpContext.User.Identity is ClaimsIdentity identity &&
            Guid.TryParse(identity.GetClaim("connId"), out var connectionId) &&
            _userConnections.TryGetValue(connectionId, out var uc))
        {
            // Unless IgnoreLoginIpAddr is set, the request must come from the IP address recorded
            // at login; a client that changes address gets the invalid connection.
            if (_securityConfig.IgnoreLoginIpAddr ||
                uc.IpAddress.Equals(httpContext.Connection.RemoteIpAddress))
            {
                // Refreshing the access time here is what keeps an active user's connection from
                // being swept.
                uc.UpdateLastAccessTime();
                return uc;
            }
        }

        return _invalidUserConnection;
    }

    private UserConnection CreateNewUserConnection(
        int tmCid, int rbCid, int rbPort,
        TmUserInfo tmUserInfo, TmServerFeatures serverFeatures, UserPermissions userPermissions)
    {
        // Each user gets a fresh API stack, and the data API and the infrastructure share the same
        // tmsApi, oikSqlApi and server service instances.
        var commonServerService = new UserServerService();
        var tmsApi = new TmsApi();
        var oikSqlApi = new OikSqlApi();
        var oikDataApi = new OikDataApi(tmsApi, oikSqlApi, commonServerService);
        var userInfrastructure = new UserInfrastructure(oikDataApi, tmsApi, oikSqlApi, commonServerService);
        // Binds the connection ids and redirector port that Login has already opened.
        userInfrastructure.InitializeTm(tmCid, rbCid, rbPort, tmUserInfo, serverFeatures);
        // The address stored here comes from the login request and is the one compared on later
        // requests.
        return UserConnection.Create(userInfrastructure, new UserInfo(tmUserInfo, userPermissions),
            _httpContextAccessor.HttpContext?.Connection.RemoteIpAddress);
    }

    /// <summary>
    /// With a 30 s sweep and a 5 min idle limit, a connection last used 5 min 10 s ago is removed,
    /// while one last used 4 min 50 s ago survives until a later sweep.
    /// </summary>
    private static readonly TimeSpan UserConnectionCheckInterval = TimeSpan.FromSeconds(30);
    private static readonly TimeSpan UserConnectionIdleTimeout = TimeSpan.FromMinutes(5);
    private static readonly TimeSpan UserConnectionTelemetrySetsTimeout = TimeSpan.FromMinutes(5);

    /// <summary>
    /// The mode is re-read on every pass; on shutdown Task.Delay throws OperationCanceledException,
    /// which ends the loop.
    /// </summary>
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            if (_securityConfig.AllowAnonymous)
            {
                CheckForExpiredAnonymousTelemetrySets();
            }
            else
            {
                CheckForExpiredUserConnectionsAndTelemetrySets();
            }
            await Task.Delay(UserConnectionCheckInterval, stoppingToken);
        }
    }

    /// <summary>
    /// Expired sets of the shared anonymous connection are deleted through the common
    /// infrastructure's TmCid.
    /// </summary>
    private void CheckForExpiredAnonymousTelemetrySets()
    {
        var expiredTagNamedSets = _anonymousUserConnection.CheckForExpiredTelemetrySets(
            UserConnectionTelemetrySetsTimeout);
        foreach (var (tagNamedSet, tmType) in expiredTagNamedSets)
        {
            Tms.DeleteTmTagNamedSet(_infr.TmCid, (TmType)tmType, tagNamedSet);
        }
    }

    private void CheckForExpiredUserConnectionsAndTelemetrySets()
    {
        // Iterates a snapshot of the keys, so connections added by concurrent logins are handled
        // on the next pass.
        foreach (var connectionId in _userConnections.Keys.ToArray())
        {
            // Проверить сначала TryGetValue, т.к. могли быть уже удалены при вызове предыдущего TryRemove
            if (_userConnections.TryGetValue(connectionId, out var uc))
            {
                if (DateTime.Now - uc.LastAccessTime > UserConnectionIdleTimeout)
                {
                    // Удалить соединение и терминировать TM, если пользователь долго не использует соединение
                    if (_userConnections.TryRemove(connectionId, out var removedUc))
                    {
                        Tms.PrintDebug($"Удалено неактивное соединение пользователя {removedUc.UserInfo.Name}");
                        // Both ids are terminated before the infrastructure is torn down; requests
                        // still holding this token then resolve to the invalid connection.
                        Tms.Terminate(removedUc.UserInfrastructure.TmCid, removedUc.UserInfrastructure.RbCid);
                        removedUc.UserInfrastructure.TerminateTm();
                    }
                }
                else
                {
                    // Signalled only for a live connection whose TM connection is lost.
                    if (!Tms.IsConnected(uc.UserInfrastructure.TmCid))
                        uc.UserInfrastructure.ServerService.NotifyOfAccessProblem();

                    // Expired sets are deleted through this user's own TmCid rather than the
                    // shared one.
                    var expiredTagNamedSets = uc.CheckForExpiredTelemetrySets(
                        UserConnectionTelemetrySetsTimeout);
                    foreach (var (tagNamedSet, tmType) in expiredTagNamedSets)
                    {
                        Tms.DeleteTmTagNamedSet(uc.UserInfrastructure.TmCid, (TmType)tmType, tagNamedSet);
                    }
                }
            }
        }
    }
}
