// Replacement of the outside TM client library: SQL side of the data API (nothing is called on it directly).
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Tm.Api;

public class OikSqlApi : IOikSqlApi
{
}
