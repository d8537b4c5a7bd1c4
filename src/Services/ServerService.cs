/*
 * Lets the host run the shared server service as a hosted service.
 */
using Belbeno.Oik.Tm.Helpers;

namespace Belbeno.Oik.Web.Services;

public class ServerService : CommonServerService, IHostedService
{
    public ServerService()
    {
    }
}
