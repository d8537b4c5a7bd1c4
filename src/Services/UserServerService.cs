/*
 * A server service that is marked connected as soon as it is created.
 */
using Belbeno.Oik.Tm.Helpers;

namespace Belbeno.Oik.Web.Services;

public class UserServerService : CommonServerService
{
    public UserServerService()
    {
        IsConnected = true;
    }
}
