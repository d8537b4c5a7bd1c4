/*
 * Registers the OIK API clients, the infrastructure and the server service as singletons. One
 * ServerService instance is exposed both as ICommonServerService and as a hosted service, so the
 * object the host starts is the same one injected into Infrastructure.
 */
using Belbeno.Oik.Tm.Api;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Web.Services;

public static class RegisterOikServices
{
    public static void AddOikServices(this IServiceCollection services)
    {
        services.AddSingleton<ITmsApi, TmsApi>()
                .AddSingleton<IOikSqlApi, OikSqlApi>()
                .AddSingleton<IOikDataApi, OikDataApi>()
                .AddSingleton<ICommonInfrastructure, Infrastructure>()
                .AddSingleton<ServerService>()
                .AddSingleton<ICommonServerService>(provider => provider.GetRequiredService<ServerService>());
        services.AddHostedService<TmWorker>()
                .AddSingleton<IHostedService>(provider => provider.GetRequiredService<ServerService>());
    }
}
