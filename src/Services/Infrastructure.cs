/*
 * Supplies the shared infrastructure with a factory for connections to the local oikdb PostgreSQL
 * database on port RbPort, where opening a connection times out after ten seconds.
 */
using Belbeno.Oik.Tm.Helpers;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Interfaces;

namespace Belbeno.Oik.Web.Services;

public class Infrastructure : CommonInfrastructure, IUserInfrastructure
{
    public Infrastructure(IOikDataApi api, ITmsApi tms, IOikSqlApi sql, ICommonServerService serverService) :
        base(api, tms, sql, serverService)
    {
    }

    public override ICommonOikSqlConnection CreateOikSqlConnection() => new CommonOikSqlConnection($"Host=127.0.0.1;Port={RbPort};Database=oikdb;Timeout=10;Username=postgres;SslMode=Disable;GssEncryptionMode=Disable");
}
