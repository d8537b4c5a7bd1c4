// Replacement of the outside TM client library: connection-state service of an infrastructure.
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Tm.Helpers;

/// <summary>Connection state; StartAsync/StopAsync let a derived class serve as a hosted service.</summary>
public class CommonServerService : ICommonServerService
{
    public bool IsConnected { get; protected set; }

    public void NotifyOfAccessProblem()
    {
        if (!IsConnected)
            Tms.PrintDebug("Нет соединения с сервером ТМ");
    }

    public Task StartAsync(CancellationToken cancellationToken) => Task.CompletedTask;

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
}
