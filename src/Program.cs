/*
 * Starts the web server. It sets up logging and temp storage, binds the Oik, Security and App
 * configuration sections as singletons, registers services, then builds the middleware pipeline.
 * Each request gets a scoped user connection from the singleton UserService. JWT bearer
 * authentication checks only the token signature. Permission policies are named by the permission
 * number. Every FastEndpoints endpoint runs UserConnectionPreProcessor first, and every endpoint
 * becomes anonymous when Security.AllowAnonymous is set.
 */
using Belbeno.Oik.Web.Hubs;
using Belbeno.Oik.Web.Server.Reporting;
using Belbeno.Oik.Web.Services;
using Belbeno.Oik.Web.Shared.EndpointModels;
using Belbeno.Oik.Web.Shared.EndpointModels.Server;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Serilog;
using Telerik.Reporting.Services;

LoggingUtil.Initialize();
StorageUtil.CleanTempDataFolder();
// The SQL selects snake_case columns into PascalCase properties.
DefaultTypeMap.MatchNamesWithUnderscores = true;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddSerilog();

// A missing section yields a default-constructed config instead of null, so the three singletons
// registered next are never null.
var oikConfig = builder.Configuration.GetSection("Oik").Get<OikConfig>() ?? new OikConfig();
var securityConfig = builder.Configuration.GetSection("Security").Get<SecurityConfig>() ?? new SecurityConfig();
var appConfig = builder.Configuration.GetSection("App").Get<AppConfig>() ?? new AppConfig();
builder.Services.AddSingleton(oikConfig).AddSingleton(securityConfig).AddSingleton(appConfig);

builder.Services.AddOikServices();
// One UserService instance is both the IUserService and a hosted service, so the background work
// and request code share its state.
builder.Services.AddSingleton<UserService>()
    .AddSingleton<IUserService>(p => p.GetRequiredService<UserService>())
    .AddHostedService(p => p.GetRequiredService<UserService>());
// The next two registrations resolve this as IUserConnection, so within one request UserInfo and
// UserInfrastructure come from the same connection.
builder.Services.AddScoped(p => p.GetRequiredService<IUserService>().GetCurrentUserConnection())
    .AddScoped(p => p.GetRequiredService<IUserConnection>().UserInfo)
    .AddScoped(p => p.GetRequiredService<IUserConnection>().UserInfrastructure)
    .AddScoped<IMqService, MqTmService>()
    .AddScoped<IDbService, DbService>()
    .AddScoped<IReportSourceResolver, OikReportSourceResolver>()
    .AddHttpContextAccessor();

builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme).AddJwtBearer(o =>
{
    // A token lives as long as its connection, which the idle sweep ends.
    o.TokenValidationParameters = new()
    {
        IssuerSigningKey = AuthorizationUtil.SigningKey,
        ValidateIssuer = false,
        ValidateAudience = false,
        ValidateLifetime = false
    };
    // Browsers cannot set headers on a web socket, so the hub takes the token from the query.
    o.Events = new()
    {
        OnMessageReceived = ctx =>
        {
            // Only requests under /hubs take access_token from the query string; other requests
            // keep using the Authorization header.
            if (ctx.Request.Path.StartsWithSegments("/hubs"))
                ctx.Token = ctx.Request.Query["access_token"];
            return Task.CompletedTask;
        }
    };
});
builder.Services.AddAuthorization(o =>
{
    // One policy per permission an endpoint requires, named by its number.
    foreach (var permission in new[] { UserPermissions.AllowReports, UserPermissions.AllowScripts })
        o.AddPolicy(((ulong)permission).ToString(), p => p.RequireAssertion(ctx =>
            ctx.Resource is HttpContext http &&
            http.RequestServices.GetRequiredService<IUserInfo>().Can(permission, securityConfig)));
});
builder.Services.AddFastEndpoints()
    .AddSingleton<IRequestBinder<EmptyEndpointRequest>, EmptyRequestBinder<EmptyEndpointRequest>>()
    .AddSingleton<IRequestBinder<SecurityRequest>, EmptyRequestBinder<SecurityRequest>>();
builder.Services.AddResponseCaching();
builder.Services.AddSignalR();
builder.Services.AddControllers();

var app = builder.Build();
app.UseResponseCaching();
// Authentication must run before authorization so the permission policies see the validated user.
app.UseAuthentication();
app.UseAuthorization();
app.UseFastEndpoints(c =>
{
    c.Endpoints.Configurator = ep =>
    {
        // securityConfig is read when each endpoint is configured at start-up, not on each
        // request.
        if (securityConfig.AllowAnonymous)
            ep.AllowAnonymous();
        // Order.Before places the user-connection pre-processor ahead of the endpoint's other
        // pre-processors.
        ep.PreProcessor<UserConnectionPreProcessor>(Order.Before);
    };
});
app.MapHub<MqttHub>("/hubs/mqtt");
app.MapControllers();
app.Run();

public partial class Program;
