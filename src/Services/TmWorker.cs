using System.Runtime.CompilerServices;
using Belbeno.Oik.Tm;
using Belbeno.Oik.Tm.Helpers;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Models;
using Serilog;

namespace Belbeno.Oik.Web.Services;

/// <summary>
/// Signs the shared infrastructure in to the TM server with the web server's own account, retrying
/// until it succeeds; the backup pair is tried when the main one fails.
/// </summary>
public class TmWorker(OikConfig config, ICommonInfrastructure infr) : BackgroundService
{
    private const string AppName = "Web";

    /// <summary>
    /// Configs whose worker is signed in to the backup pair; user sign-ins follow it there.
    /// </summary>
    private static readonly ConditionalWeakTable<OikConfig, object> OnBackup = new();

    public static string CreateTmConnectionString(OikConfig config) =>
        OnBackup.TryGetValue(config, out _) ? $"{config.BackupHost}/{config.BackupTm}" : $"{config.Host}/{config.Tm}";

    public static string CreateRbConnectionString(OikConfig config) =>
        OnBackup.TryGetValue(config, out _) ? $"{config.BackupHost}/{config.BackupRb}" : $"{config.Host}/{config.Rb}";

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested && !ConnectMainOrBackup())
        {
            await Task.Delay(TimeSpan.FromSeconds(config.RetrySeconds), stoppingToken);
        }
    }

    private bool ConnectMainOrBackup()
    {
        OnBackup.Remove(config);
        if (Connect())
            return true;
        if (string.IsNullOrEmpty(config.BackupHost))
            return false;
        OnBackup.AddOrUpdate(config, config);
        return Connect();
    }

    private bool Connect()
    {
        // Credentials are per thread, so every call below stays on this thread.
        Tms.SetUserCredentialsForThread(config.User, config.Password);
        var tmCid = Tms.Connect(null, CreateTmConnectionString(config), AppName);
        if (!Tms.IsConnected(tmCid))
        {
            Log.Warning("Нет связи с сервером ТМ {Server}: {Reason}", CreateTmConnectionString(config), Tms.GetConnectionErrorText(tmCid));
            Tms.Disconnect(tmCid);
            return false;
        }

        var rbCid = Tms.Connect(null, CreateRbConnectionString(config), AppName, Tms.EmptyTmCallbackDelegate);
        var rbPort = Tms.IsConnected(rbCid) ? Tms.OpenSqlRedirector(rbCid) : 0;
        var userInfo = Tms.GetUserInfo(tmCid, config.Tm);
        if (rbPort == 0 || userInfo == null)
        {
            Log.Warning("Нет связи с сервером РБ {Server}: {Reason}", CreateRbConnectionString(config), Tms.GetConnectionErrorText(rbCid));
            Tms.Disconnect(tmCid);
            Tms.Disconnect(rbCid);
            return false;
        }

        ((CommonInfrastructure)infr).InitializeTm(tmCid, rbCid, rbPort, userInfo, Tms.GetTmServerFeatures(tmCid));
        Log.Information("Установлена связь с сервером ТМ {Server}", CreateTmConnectionString(config));
        return true;
    }
}
