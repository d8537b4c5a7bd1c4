using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Net.Sockets;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Shared.EndpointModels.Server;
using Belbeno.Oik.Web.Shared.EndpointModels.User;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;

namespace Belbeno.Oik.Web.Tests;

/// <summary>
/// The program as it starts, on the PostgreSQL database that scripts/oikdb.sh made, with settings of the test's own.
/// </summary>
public class OikWebFactory : WebApplicationFactory<Program>
{
    /// <summary>Settings of the test's own, over appsettings.json.</summary>
    public (string Key, string Value)[] Settings { get; init; } = [];

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("Oik:RetrySeconds", "1");
        foreach (var (key, value) in Settings)
            builder.UseSetting(key, value);
        // The test server gives requests no remote address, while a sign-in is bound to one; a test may pick it.
        builder.ConfigureServices(s => s.AddSingleton<IStartupFilter, RemoteAddressFilter>());
    }

    /// <summary>An open connection to the test database, for the rows a test makes and reads.</summary>
    public static NpgsqlConnection OpenDatabase()
    {
        var port = Environment.GetEnvironmentVariable("OIK_SQL_PORT") ?? "55432";
        var connection = new NpgsqlConnection($"Host=127.0.0.1;Port={port};Database=oikdb;Username=postgres");
        connection.Open();
        return connection;
    }

    /// <summary>
    /// Runs the program as a process of its own, as the README starts it, and the test on a client of it:
    /// FastEndpoints configures its endpoints once per process, so a mode that changes them needs its own.
    /// </summary>
    public static async Task RunProgramAsync(string[] args, Func<HttpClient, Task> test)
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
        listener.Stop();
        using var server = Process.Start(new ProcessStartInfo("dotnet", ["Belbeno.Oik.Web.dll", "--urls", url, .. args])
        {
            WorkingDirectory = AppContext.BaseDirectory,
            RedirectStandardOutput = true
        })!;
        try
        {
            using var client = new HttpClient { BaseAddress = new Uri(url) };
            for (var i = 0; i < 100; i++)
            {
                await Task.Delay(200);
                if (await client.GetAsync(new SecurityData().Route).ContinueWith(t => t.IsCompletedSuccessfully))
                    break;
            }
            await test(client);
        }
        finally
        {
            server.Kill();
        }
    }

    /// <summary>Waits until the server's own TM connection is up, as the TM worker brings it.</summary>
    public async Task<ICommonInfrastructure> WaitForTmAsync()
    {
        var infr = Services.GetRequiredService<ICommonInfrastructure>();
        for (var i = 0; i < 100 && infr.TmCid == 0; i++)
            await Task.Delay(100);
        Assert.NotEqual(0, infr.TmCid);
        return infr;
    }

    public async Task<HttpResponseMessage> LoginAsync(string username, string password)
    {
        await WaitForTmAsync();
        return await CreateClient().PostAsJsonAsync(new LoginData().Route, new LoginRequest { Username = username, Password = password });
    }

    /// <summary>A client signed in as a stand-in user of tms.json (password = name).</summary>
    public async Task<HttpClient> SignInAsync(string username)
    {
        var response = await LoginAsync(username, username);
        response.EnsureSuccessStatusCode();
        var token = (await response.Content.ReadFromJsonAsync<LoginResponse>())!.Token;
        var client = CreateClient();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return client;
    }

    private class RemoteAddressFilter : IStartupFilter
    {
        public Action<IApplicationBuilder> Configure(Action<IApplicationBuilder> next) => app =>
        {
            app.Use((ctx, nextMiddleware) =>
            {
                ctx.Connection.RemoteIpAddress = IPAddress.Parse(ctx.Request.Headers["X-Test-Address"].FirstOrDefault() ?? "127.0.0.1");
                return nextMiddleware();
            });
            next(app);
        };
    }
}

[CollectionDefinition(nameof(OikCollection))]
public class OikCollection : ICollectionFixture<OikWebFactory>;
