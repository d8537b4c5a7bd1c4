// Replacement of the outside TM client library: one TM/RB connection pair with its data API and SQL access.
using Belbeno.Oik.Tm.Api;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Tm.Helpers;

/// <summary>
/// Holds the cids, SQL port and user of a connection; the project's infrastructures add how the SQL connection
/// is made. The data API objects passed in are bound to it, so their calls use these cids and this SQL access.
/// </summary>
public abstract class CommonInfrastructure : ICommonInfrastructure
{
    protected CommonInfrastructure(IOikDataApi api, ITmsApi tms, IOikSqlApi sql, ICommonServerService serverService)
    {
        OikDataApi = api;
        TmsApi = tms;
        OikSqlApi = sql;
        ServerService = serverService;
        (api as OikDataApi)?.Attach(this);
        (tms as TmsApi)?.Attach(this);
    }

    public IOikDataApi OikDataApi { get; }
    public ITmsApi TmsApi { get; }
    public IOikSqlApi OikSqlApi { get; }
    public ICommonServerService ServerService { get; }
    public int TmCid { get; private set; }
    public int RbCid { get; private set; }
    /// <summary>PostgreSQL port the SQL redirector handed out.</summary>
    public int RbPort { get; private set; }
    public TmUserInfo? TmUserInfo { get; private set; }
    public TmServerFeatures? TmServerFeatures { get; private set; }

    public void InitializeTm(int tmCid, int rbCid, int rbPort, TmUserInfo? userInfo, TmServerFeatures? features)
    {
        TmCid = tmCid;
        RbCid = rbCid;
        RbPort = rbPort;
        TmUserInfo = userInfo;
        TmServerFeatures = features;
    }

    /// <summary>Forgets the cids (the caller disconnects them with Tms.Terminate).</summary>
    public void TerminateTm()
    {
        TmCid = 0;
        RbCid = 0;
    }

    public abstract ICommonOikSqlConnection CreateOikSqlConnection();
}
