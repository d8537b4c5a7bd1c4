/*
 * An empty SignalR hub that only authorized callers may connect to.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;

namespace Belbeno.Oik.Web.Hubs;

[Authorize]
public class MqttHub : Hub
{
}
