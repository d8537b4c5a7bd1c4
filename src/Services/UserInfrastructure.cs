/*
 * Uses the same local oikdb connection as Infrastructure, but CommandTimeout=0 lets commands run
 * without a time limit. Opening the connection still times out after ten seconds.
 */
using Belbeno.Oik.Tm.Helpers;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Interfaces;

namespace Belbeno.Oik.Web.Services;

public class UserInfrastructure : CommonInfrastructure, IUserInfrastructure
{
    public UserInfrastructure(IOikDataApi api, ITmsApi tms, IOikSqlApi sql, ICommonServerService serverService) :
        base(api, tms, sql, serverService)
    {
    }
    
    public override ICommonOikSqlConnection CreateOikSqlConnection() => new CommonOikSqlConnection($"Host=127.0.0.1;Port={RbPort};Database=oikdb;Timeout=10;Username=postgres;SslMode=Disable;GssEncryptionMode=Disable;CommandTimeout=0;");
}
