/*
 * Runs the placard endpoints end to end against the shared host and database. Each test seeds its
 * own rows through Rows with a fresh key, signs in through the factory and calls routes taken from
 * the endpoint data classes. It then checks the JSON, the stored rows and, for a move, the edit
 * broadcast. Results are captured before the cleanup DELETE runs and asserted after it, so a
 * failing assertion still leaves the tables empty of this test's rows. The last test gives a
 * derived factory a StuckDbService, which drives the write endpoints into each non-writable
 * result.
 */
using System.Net.Http.Json;
using System.Text;
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Helpers;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Services;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Models;
using Belbeno.Oik.Web.Services;
using Belbeno.Oik.Web.Shared.EndpointModels.Commands;
using Belbeno.Oik.Web.Shared.EndpointModels.Placards;
using Dapper;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using static System.Net.HttpStatusCode;

namespace Belbeno.Oik.Web.Tests;

[Collection(nameof(OikCollection))]
public class PlacardsTests(OikWebFactory factory)
{
    // A placard type t with an icon, and a placard of it with index 4.
    private static async Task<(int Type, Guid Placard)> InsertPlacardAsync()
    {
        // A fresh key per call keeps each test's placard type apart from the others. Both INSERTs
        // below fill their tables by position, so the VALUES order must follow the column order.
        var (t, id) = (Rows.Key(), Guid.NewGuid());
        // The placard row carries index 4, comment note and equipment Q1, which are the values the
        // tests read back. @t is bound once in the type row and twice in the placard row.
        await Rows.ExecAsync("""
            INSERT INTO oik_placards_types VALUES (@t, 'Заземлено', 3, '\x89504e47', 1);
            INSERT INTO oik_placards_active VALUES (@id, @t, '2024-01-02 03:04:05', 'operator', 4, 'note', 1, 1, 0, 0, @t, 1, 10, 'Q1');
            """, new { t, id });
        return (t, id);
    }

    [Fact]
    public async Task PlacardsTypesImageAndIndex()
    {
        var (t, id) = await InsertPlacardAsync();
        var op = await factory.SignInAsync("operator");
        // Taken asks whether an index of type t is in use. With the seeded placard at index 4,
        // Taken(4) must be true and Taken(5) false.
        async Task<bool> Taken(int index) => (await op.Json<PlacardsIsIndexTakenResponse>($"{new PlacardsIsIndexTakenData().Route}?typeId={t}&index={index}")).Result;

        var placard = (await op.Json<PlacardsResponse>(new PlacardsData().Route)).Placards.Single(p => p.Id == id);
        var type = (await op.Json<PlacardTypesResponse>(new PlacardTypesData().Route)).Placards.Single(p => p.Id == t);
        var image = await op.GetAsync($"{new PlacardImageData().Route}?id={t}");
        // Both index checks run before the DELETE below, while the placard still holds index 4.
        var (taken, free) = (await Taken(4), await Taken(5));
        await Rows.ExecAsync("DELETE FROM oik_placards_active WHERE id = @id; DELETE FROM oik_placards_types WHERE id = @t", new { id, t });

        Assert.Equal((t, "Заземлено", 4, "note", "Q1"), (placard.TypeId, placard.TypeName, placard.Index, placard.Comment, placard.EquipmentName));
        // Action 3 and the four-byte icon come from the seeded type row. The image endpoint serves
        // those same four bytes as image/png.
        Assert.Equal((3, 4, "image/png", 4), (type.Action, type.Icon!.Length, image.Content.Headers.ContentType?.MediaType, (await image.Content.ReadAsByteArrayAsync()).Length));
        // This image request runs after the DELETE, so the removed type answers NotFound.
        Assert.Equal((true, false, NotFound), (taken, free, await op.StatusAsync($"{new PlacardImageData().Route}?id={t}")));
    }

    [Fact]
    public async Task MovePlacardUpdatesTheOffsetsAndPublishesTheEdit()
    {
        var (_, id) = await InsertPlacardAsync();
        var messages = new List<string>();
        // Subscribing before the move is needed, or the edit broadcast could be missed. Disposing
        // at the end stops later messages from landing in this list.
        using var _ = MqttBroker.Subscribe(MqttKnownTopic.PlacardEditedBroadcast, p => messages.Add(Encoding.UTF8.GetString(p)));
        var op = await factory.SignInAsync("operator");

        var moved = await op.PostAsJsonAsync(new MovePlacardData().Route, new MovePlacardRequest { Id = id, OffsetX = 12.5, OffsetY = -3, EquipmentName = "Q1" });
        // A Guid with no row answers NotFound.
        var unknown = await op.PostAsJsonAsync(new MovePlacardData().Route, new MovePlacardRequest { Id = Guid.NewGuid() });

        await using var db = OikWebFactory.OpenDatabase();
        Assert.Equal((NoContent, NotFound), (moved.StatusCode, unknown.StatusCode));
        // The offsets are read straight from the table as doubles, so -3 compares as -3.0.
        Assert.Equal((12.5, -3.0), await db.QuerySingleAsync<(double, double)>("SELECT offset_x, offset_y FROM oik_placards_active WHERE id = @id", new { id }));
        // The published edit holds both the old and the new index and comment, and they are equal
        // because a move changes neither. Matching is by substring on the serialized JSON, so
        // field names and their order matter.
        Assert.Single(messages, m => m.Contains(id.ToString()) && m.Contains("\"Index\":4,\"NewIndex\":4,") && m.Contains("\"Comment\":\"note\",\"NewComment\":\"note\",")
            && m.Contains("\"EquipmentName\":\"Q1\""));
    }

    [Fact]
    public async Task DbServiceChecksWritesOnly()
    {
        // Update on the default connection answers Ok. Against the connection aimed at port 1 with
        // a two-second timeout, Insert answers NoConnection while Select still answers Ok, so only
        // writes are checked against the database.
        var db = new DbService((IUserInfrastructure)await factory.WaitForTmAsync());
        using var unreachable = new CommonOikSqlConnection("Host=127.0.0.1;Port=1;Database=oikdb;Username=postgres;Timeout=2");

        Assert.Equal(DbValidationResult.Ok, await db.Validate(DbValidationAction.Update));
        Assert.Equal(DbValidationResult.NoConnection, await db.Validate(DbValidationAction.Insert, unreachable));
        Assert.Equal(DbValidationResult.Ok, await db.Validate(DbValidationAction.Select, unreachable));
    }

    [Fact]
    public async Task WritingEndpointsAnswer409WhenTheDatabaseIsNotWritable()
    {
        var (_, id) = await InsertPlacardAsync();
        await using var app = new StuckDbFactory();
        var op = await app.SignInAsync("operator");
        var answers = new List<(System.Net.HttpStatusCode, string)>();
        // Both non-writable results are tried on two writing endpoints, and the status and body of
        // all four answers are kept.
        foreach (var result in new[] { DbValidationResult.ReadOnly, DbValidationResult.NoConnection })
        {
            // Result is static, so every scoped StuckDbService the host creates answers the value
            // set here.
            StuckDbService.Result = result;
            foreach (var answer in new[]
                     {
                         await op.PostAsJsonAsync(new MovePlacardData().Route, new MovePlacardRequest { Id = id, OffsetX = 7 }),
                         await op.PostAsJsonAsync(new SetEventNotesData().Route, new SetEventNotesRequest { UserActionId = 1, Comment = "x" })
                     })
                answers.Add((answer.StatusCode, await answer.Content.ReadAsStringAsync()));
        }

        await using var db = OikWebFactory.OpenDatabase();
        Assert.All(answers, a => Assert.Equal(Conflict, a.Item1));
        Assert.Equal(2, answers.Select(a => a.Item2).Distinct().Count()); // one reason for read-only, another for no connection
        // offset_x stays 0 and no note row with id 1 exists, so the 409 answers left both tables
        // untouched.
        Assert.Equal((0.0, 0L), await db.QuerySingleAsync<(double, long)>(
            "SELECT offset_x, (SELECT count(*) FROM oik_user_actions_log_notes WHERE id = 1) FROM oik_placards_active WHERE id = @id", new { id }));
    }

    // The program with a database check that answers StuckDbService.Result.
    private class StuckDbFactory : OikWebFactory
    {
        /// <summary>
        /// The base setup runs first, and ConfigureTestServices then adds StuckDbService after the
        /// program's own registrations. Resolving IDbService therefore yields it.
        /// </summary>
        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            base.ConfigureWebHost(builder);
            builder.ConfigureTestServices(s => s.AddScoped<IDbService, StuckDbService>());
        }
    }

    /// <summary>
    /// Both Validate overloads ignore their action and connection and answer the static Result.
    /// </summary>
    private class StuckDbService : IDbService
    {
        public static DbValidationResult Result { get; set; }

        public Task<DbValidationResult> Validate(DbValidationAction action) => Task.FromResult(Result);

        public Task<DbValidationResult> Validate(DbValidationAction action, ICommonOikSqlConnection sql) => Task.FromResult(Result);
    }
}
