/*
 * Checks sign-in and the token check. LoginAsync returns the raw response so refusals can be
 * inspected, and SignInAsync returns an authorized client. The tests cover the user and rights
 * given after sign-in, the server's refusal texts, tokens that are missing, idle or presented from
 * another address, and the hub negotiate route. StartTests builds its own program per test, for
 * anonymous mode and for falling back to the backup TM host.
 */
using System.Collections.Concurrent;
using System.Reflection;
using System.Net;
using System.Net.Http.Json;
using Belbeno.Oik.Tm.Helpers;
using Belbeno.Oik.Web.Models;
using Belbeno.Oik.Web.Services;
using Belbeno.Oik.Web.Shared.EndpointModels.Server;
using Belbeno.Oik.Web.Shared.EndpointModels.User;
using Belbeno.Oik.Web.Shared.Models;
using Microsoft.Extensions.DependencyInjection;

namespace Belbeno.Oik.Web.Tests;

[Collection(nameof(OikCollection))]
public class SignInTests(OikWebFactory factory)
{
    [Fact]
    public async Task UserEndpointAnswersTheSignedInUser()
    {
        var client = await factory.SignInAsync("operator");

        var user = await client.GetFromJsonAsync<UserResponse>(new UserData().Route);

        // The operator is user 2 in group 2 and holds exactly these four permissions.
        Assert.Equal((2, 2, "operator", "Диспетчеры"), (user!.Id, user.GroupId, user.Name, user.Category));
        Assert.Equal(UserPermissions.WriteAccess | UserPermissions.AnalogEdit | UserPermissions.TcAccess | UserPermissions.AllowReports, user.Permissions);
    }

    [Fact]
    public async Task WrongPasswordAnswers401WithTheServersReason()
    {
        var response = await factory.LoginAsync("operator", "wrong");

        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        // The 401 body carries the server's own message text.
        Assert.Contains("Неверное имя пользователя или пароль", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task UserWithoutAdditionalRightsIsRefused()
    {
        var response = await factory.LoginAsync("norights", "norights");

        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        Assert.Contains("дополнительные права", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task EmptyPasswordIsAValidationError()
    {
        var response = await factory.LoginAsync("operator", "");

        // An empty password answers BadRequest, not 401.
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
    }

    [Fact]
    public async Task SecurityAnswersWithoutAToken()
    {
        var security = await factory.CreateClient().GetFromJsonAsync<SecurityResponse>(new SecurityData().Route);

        // The security settings are readable without a token, and they show that anonymous access
        // is off.
        Assert.False(security!.AllowAnonymous);
    }

    [Fact]
    public async Task RequestWithoutATokenIsRefused()
    {
        var response = await factory.CreateClient().GetAsync(new UserData().Route);

        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
    }

    [Fact]
    public async Task TokenUsedFromAnotherAddressIsRefused()
    {
        var client = await factory.SignInAsync("viewer");
        // The address header is added after sign-in, so a token issued for one address is
        // presented from another.
        client.DefaultRequestHeaders.Add("X-Test-Address", "10.0.0.9");

        var response = await client.GetAsync(new UserData().Route);

        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
    }

    [Fact]
    public async Task IdleSweepEndsAConnectionUnusedForFiveMinutes()
    {
        // The connection table is a private field, so reflection reads it. The keys taken before
        // sign-in single out the new connection.
        var connections = (ConcurrentDictionary<Guid, UserConnection>)typeof(UserService)
            .GetField("_userConnections", BindingFlags.NonPublic | BindingFlags.Instance)!
            .GetValue(factory.Services.GetRequiredService<UserService>())!;
        var before = connections.Keys.ToHashSet();
        var client = await factory.SignInAsync("viewer");
        var connection = connections.Values.Single(c => !before.Contains(c.Id));
        // Moving its last access six minutes back makes the connection look idle without waiting.
        typeof(UserConnection).GetField("_lastAccessTicks", BindingFlags.NonPublic | BindingFlags.Instance)!
            .SetValue(connection, DateTime.Now.AddMinutes(-6).Ticks);

        // The sweep runs every 30 seconds; a request would count as use, so only the table is watched.
        for (var i = 0; i < 40 && connections.ContainsKey(connection.Id); i++)
            await Task.Delay(1000);

        // Up to 40 one-second waits span more than one sweep. Once the entry is gone, the token
        // answers 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync(new UserData().Route)).StatusCode);
    }

    [Fact]
    public async Task HubRefusesAConnectionWithoutAToken()
    {
        // The hub's negotiate call needs a token, as the other routes do.
        var response = await factory.CreateClient().PostAsync("/hubs/mqtt/negotiate?negotiateVersion=1", null);

        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
    }

    [Fact]
    public async Task HubAcceptsASignedInUser()
    {
        var client = await factory.SignInAsync("viewer");

        var response = await client.PostAsync("/hubs/mqtt/negotiate?negotiateVersion=1", null);

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
    }
}

/// <summary>
/// This class is outside the shared collection because each test starts its own program with its
/// own settings.
/// </summary>
public class StartTests
{
    [Fact]
    public Task AnonymousModeAnswersWithoutAToken() =>
        OikWebFactory.RunProgramAsync(["--Security:AllowAnonymous=true"], async client =>
        {
            var user = await client.GetFromJsonAsync<UserResponse>(new UserData().Route);

            Assert.True(user!.IsAnonymous);
        });

    [Fact]
    public async Task TmWorkerFallsBackToTheBackupHost()
    {
        // The main host is set to mainhost and the backup host to "." for this program.
        await using var factory = new OikWebFactory { Settings = [("Oik:Host", "mainhost"), ("Oik:BackupHost", ".")] };

        var infr = (CommonInfrastructure)await factory.WaitForTmAsync();

        // A nonzero RbPort and a working admin login show that the TM connection came up with
        // these settings.
        Assert.NotEqual(0, infr.RbPort);
        Assert.Equal(HttpStatusCode.OK, (await factory.LoginAsync("admin", "admin")).StatusCode);
    }

}
