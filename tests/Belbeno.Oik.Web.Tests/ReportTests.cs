/*
 * Checks that report lookup, search and rendering respect read rights. The helper seeds report
 * documents with DocumentsTests and attaches a definition to two of them under one fresh
 * specialty. The tests then query and render those reports as the operator and as the admin.
 */
using System.Net.Http.Json;
using Belbeno.Oik.Web.Shared.EndpointModels.Documents;
using static System.Net.HttpStatusCode;

namespace Belbeno.Oik.Web.Tests;

[Collection(nameof(OikCollection))]
public class ReportTests(OikWebFactory factory)
{
    // Report documents of one unusual specialty, each with a definition: the operator's own and the admin's.
    private static async Task<(Guid Own, Guid Admin, int Specialty)> InsertReportsAsync()
    {
        // d[2] and d[3] become the operator's own report and the admin's. convert_to stores each
        // definition as UTF-8 bytes, and rendering returns them as text.
        var d = await DocumentsTests.InsertDocumentsAsync(docType: 3);
        var s = Rows.Key();
        await Rows.ExecAsync("INSERT INTO oik_doc_report VALUES (@o, @s, convert_to('<own/>', 'UTF8')), (@a, @s, convert_to('<admin/>', 'UTF8'))",
            new { o = d[2], a = d[3], s });
        return (d[2], d[3], s);
    }

    [Fact]
    public async Task ReportInfoAndReportsOfASpecialtyApplyTheReadRights()
    {
        var (own, admin, specialty) = await InsertReportsAsync();
        var (op, route) = (await factory.SignInAsync("operator"), new ReportInfoData().Route);
        async Task<IEnumerable<Guid>> Find(HttpClient c) =>
            (await c.Json<ReportFindBySpecialtyResponse>($"{new ReportFindBySpecialtyData().Route}?specialty={specialty}")).Reports.Select(r => r.Id).Order();

        var info = await op.Json<ReportInfoResponse>($"{route}?id={own}");

        Assert.Equal((own.ToString(), specialty), (info.Name, info.Specialty));
        // StatusesAsync requests the route once per id. The admin's report is Forbidden to the
        // operator, while an unknown id is NotFound.
        Assert.Equal([Forbidden, NotFound], await op.StatusesAsync(route, admin, Guid.NewGuid()));
        // Search by specialty applies the same rights: the operator finds only the own report and
        // the admin finds both. Both sides are ordered, so row order does not affect the
        // comparison.
        Assert.Equal([own], await Find(op));
        Assert.Equal(new[] { own, admin }.Order(), await Find(await factory.SignInAsync("admin")));
    }

    [Fact]
    public async Task ReportServiceRendersAReportTheUserMayRead()
    {
        var (own, admin, _) = await InsertReportsAsync();
        var op = await factory.SignInAsync("operator");
        // Render posts to the report route by its literal path with format XML, and the body is
        // the stored definition.
        Task<HttpResponseMessage> Render(HttpClient c, Guid report) => c.PostAsJsonAsync("api/report/documents", new { report, format = "XML" });

        var rendered = await Render(op, own);

        Assert.Equal(("<own/>", "application/xml"), (await rendered.Content.ReadAsStringAsync(), rendered.Content.Headers.ContentType?.MediaType));
        // The admin may render the admin's report. In the check below, the operator asking for
        // that same report gets NotFound rather than Forbidden, the same answer as an unknown id
        // or a client without a sign-in.
        Assert.Equal("<admin/>", await (await Render(await factory.SignInAsync("admin"), admin)).Content.ReadAsStringAsync());
        // Unknown, not readable by the user, no signed-in user.
        Assert.Equal((NotFound, NotFound, NotFound),
            ((await Render(op, Guid.NewGuid())).StatusCode, (await Render(op, admin)).StatusCode, (await Render(factory.CreateClient(), own)).StatusCode));
    }
}
