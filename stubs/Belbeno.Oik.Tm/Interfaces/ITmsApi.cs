// Replacement of the outside TM client library: TM server API and SQL API interfaces.
namespace Belbeno.Oik.Tm.Interfaces;

public interface ITmsApi
{
    Task<TmServerInfo> GetServerInfo();
}

/// <summary>SQL side of the data API; nothing is called on it directly.</summary>
public interface IOikSqlApi
{
}
