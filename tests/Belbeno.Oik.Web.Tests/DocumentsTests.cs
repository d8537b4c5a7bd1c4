/*
 * Integration tests that seed document, content, scheme and binding rows straight into the test
 * database through Rows. They then call the document endpoints as the operator, viewer, admin and
 * oikweb users and check what each may list, read and fetch. Each test makes its own random ids or
 * keys, so listings are filtered to those ids rather than assuming the shared database is
 * otherwise empty. Where a test cleans up, it gathers every response first and deletes its rows
 * before asserting, so a failing assertion leaves nothing behind. Rows also wraps HttpClient to
 * return either a parsed JSON body or just the status code.
 */
using System.Net;
using System.Net.Http.Json;
using Belbeno.Oik.Web.Models;
using Belbeno.Oik.Web.Shared.EndpointModels;
using Belbeno.Oik.Web.Shared.EndpointModels.Documents;
using Belbeno.Oik.Web.Shared.Feature;
using Belbeno.Oik.Web.Shared.Models;
using Dapper;
using static System.Net.HttpStatusCode;

namespace Belbeno.Oik.Web.Tests;

/// <summary>
/// Members of OikCollection share one OikWebFactory and its server, and xUnit does not run members
/// of one collection in parallel, which the static ExcelDashboard switch below relies on.
/// </summary>
[Collection(nameof(OikCollection))]
public class DocumentsTests(OikWebFactory factory)
{
    // A collective, a group-2, an operator's (user 2) and an admin's (user 1) document, named by their ids.
    internal static async Task<Guid[]> InsertDocumentsAsync(int docType = 1)
    {
        Guid[] d = [Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid()];
        // Columns go id, type, name, user id, group id, as the read assertion below shows. Each
        // name is the id as text, and the row with neither user nor group is the collective one.
        await Rows.ExecAsync("""
            INSERT INTO oik_doc VALUES (@c, @t, @c::text, NULL, NULL), (@g, @t, @g::text, NULL, 2), (@o, @t, @o::text, 2, NULL), (@a, @t, @a::text, 1, NULL)
            """, new { c = d[0], g = d[1], o = d[2], a = d[3], t = docType });
        return d;
    }

    [Fact]
    public async Task CatalogAndReadsFollowTheRights()
    {
        // Type 2 differs from the default 1, so the single read below shows that the stored type
        // is passed through.
        var d = await InsertDocumentsAsync(docType: 2);
        // Tags go in as b then a, and the catalog is expected to give them back as a,b.
        await Rows.ExecAsync("INSERT INTO oik_doc_tags VALUES (@o, 'b'), (@o, 'a')", new { o = d[2] });
        var (op, viewer, admin) = (await factory.SignInAsync("operator"), await factory.SignInAsync("viewer"), await factory.SignInAsync("admin"));
        var route = new DocumentData().Route;
        // Only this test's four ids are kept, because the catalog lists every document the user
        // may see in the shared database.
        async Task<List<DocumentCatalogResponse.Dto>> Catalog(HttpClient c) =>
            (await c.Json<DocumentCatalogResponse>(new DocumentCatalogData().Route)).Documents.Where(x => d.Contains(x.Id)).ToList();

        var (opCatalog, viewerCatalog, adminCatalog) = (await Catalog(op), await Catalog(viewer), await Catalog(admin));
        var doc = await op.Json<DocumentResponse>($"{route}?id={d[2]}");
        // The admin reads the three documents the operator may not. The operator's last id is
        // unknown and is expected to give NotFound rather than Forbidden.
        var (opReads, adminReads) = (await op.StatusesAsync(route, d[0], d[1], d[3], Guid.NewGuid()), await admin.StatusesAsync(route, d[0], d[1], d[3]));
        // Removed before any assertion, so a failure does not leave rows for other tests.
        await Rows.ExecAsync("DELETE FROM oik_doc WHERE id = ANY(@d); DELETE FROM oik_doc_tags WHERE doc_id = ANY(@d)", new { d });

        // Operator and viewer hold neither the all, collective nor group right: only own documents.
        var own = Assert.Single(opCatalog);
        Assert.Equal((d[2], 2, "a,b"), (own.Id, own.UserId, string.Join(",", own.Tags!)));
        // The viewer owns none of the four and sees none; the admin sees all four.
        Assert.Equal((0, 4), (viewerCatalog.Count, adminCatalog.Count));
        Assert.Equal((2, d[2].ToString(), 2, (int?)null), (doc.DocType, doc.Name, doc.UserId, doc.GroupId));
        Assert.Equal([Forbidden, Forbidden, Forbidden, NotFound], opReads);
        Assert.Equal([OK, OK, OK], adminReads);
    }

    [Fact]
    public async Task GroupAndCollectiveRulesNeedTheirRights()
    {
        var me = ((Tm.Helpers.CommonInfrastructure)await factory.WaitForTmAsync()).TmUserInfo; // the server's own user: id 5, group 1
        var (department, documents) = (new UserInfo(me, UserPermissions.ViewDepartment), new UserInfo(me, UserPermissions.ViewDocuments));
        (int?, int?)[] docs = [(null, 1), (null, 2), (null, null), (5, 1), (6, 1)];

        // Each tuple is (user id, group id). With ViewDepartment, (null,1) is the server user's
        // own group and so is readable, while (null,2) is another group. The collective
        // (null,null) needs another right, and (5,1) is the user's own. (6,1) belongs to another
        // user even inside group 1, so a set user id decides over the group. ViewDocuments instead
        // opens the collective document and, again, the user's own.
        Assert.Equal([true, false, false, true, false], docs.Select(x => department.CanReadDocument(x.Item1, x.Item2, new SecurityConfig())));
        Assert.Equal([false, false, true, true, false], docs.Select(x => documents.CanReadDocument(x.Item1, x.Item2, new SecurityConfig())));
    }

    [Fact]
    public async Task ContentIsSentWithItsTypeAndMissingContentIs404()
    {
        var d = await InsertDocumentsAsync();
        // PDF, Excel dashboard and SVG content go to the operator's document. SVG also goes to the
        // collective one, so that stored content can still be refused.
        await Rows.ExecAsync("""
            INSERT INTO oik_doc_pdf VALUES (@o, '%PDF'); INSERT INTO oik_doc_excel_dashboard VALUES (@o, 'PK'); INSERT INTO oik_doc_svg VALUES (@o, '<svg/>'), (@c, '<svg/>');
            """, new { o = d[2], c = d[0] });
        var op = await factory.SignInAsync("operator");
        // EnsureSuccessStatusCode throws on a non-2xx answer, so a refused read fails the test
        // here instead of comparing an error body.
        async Task<(string?, string)> Content(string route, Guid id)
        {
            var r = (await op.GetAsync($"{route}?id={id}")).EnsureSuccessStatusCode();
            return (r.Content.Headers.ContentType?.MediaType, await r.Content.ReadAsStringAsync());
        }
        var (pdf, xlsx, svg) = (new PdfContentData().Route, new ExcelDashboardContentData().Route, new SvgContentData().Route);

        Assert.Equal(("application/pdf", "%PDF"), await Content(pdf, d[2]));
        Assert.Equal(("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", "PK"), await Content(xlsx, d[2]));
        Assert.Equal(("image/svg+xml", "<svg/>"), await Content(svg, d[2]));
        // No PDF row exists for the collective document, yet the answer is Forbidden, not
        // NotFound: rights are checked before the content is looked up.
        Assert.Equal(Forbidden, await op.StatusAsync($"{pdf}?id={d[0]}"));
        Assert.Equal([Forbidden, NotFound], await op.StatusesAsync(svg, d[0], Guid.NewGuid()));
        // A static switch that makes the Excel route answer NotFound even for stored content. The
        // finally block puts it back, since every test in the process sees it.
        ExcelDashboard.IsDisabled = true;
        try
        {
            Assert.Equal(NotFound, await op.StatusAsync($"{xlsx}?id={d[2]}"));
        }
        finally
        {
            ExcelDashboard.IsDisabled = false;
        }
    }

    [Fact]
    public async Task CimSchemeContentElementsStylesAndCalcScript()
    {
        // key, a Guid as text, names the library item and the style, and later serves as an id
        // that has no scheme content or script.
        var (id, key) = (Guid.NewGuid(), Guid.NewGuid().ToString());
        // id gets scheme content and an enabled script but no oik_doc row.
        await Rows.ExecAsync("""
            INSERT INTO oik_doc_me VALUES (@id, '<diagram/>'); INSERT INTO oik_me_libitem VALUES (@key, '{}'); INSERT INTO oik_me_style VALUES (@key, '<style/>');
            INSERT INTO oik_doc_calc_scripts VALUES (@id, 'x = 1;', true);
            """, new { id, key });
        // The admin's document from a fresh set, given its own scheme content and script.
        var a = (await InsertDocumentsAsync())[3];
        await Rows.ExecAsync("INSERT INTO oik_doc_me VALUES (@a, '<admin/>'); INSERT INTO oik_doc_calc_scripts VALUES (@a, 'y = 2;', true)", new { a });
        var (op, admin, script) = (await factory.SignInAsync("operator"), await factory.SignInAsync("admin"), new DocumentCalcScriptData().Route);
        var web = await factory.SignInAsync("oikweb"); // AllowScripts, but no right to read others' documents

        // Both listings are filtered to key, since they hold every library item and style stored.
        var elements = (await op.Json<CimSchemeCustomElementsResponse>(new CimSchemeCustomElementsData().Route)).CustomElements.Where(e => e.Id == key);
        var styles = (await op.Json<CimSchemeStylesResponse>(new CimSchemeStylesData().Route)).Styles.Where(e => e.Id == key);
        await Rows.ExecAsync("DELETE FROM oik_me_libitem WHERE id = @key; DELETE FROM oik_me_style WHERE style_key = @key", new { key });
        // An id with no script is expected to give an empty, disabled script rather than NotFound.
        var (set, unknown) = (await admin.Json<DocumentCalcScriptResponse>($"{script}?id={id}"), await admin.Json<DocumentCalcScriptResponse>($"{script}?id={key}"));

        Assert.Equal(("{}", "<style/>"), (elements.Single().Value, styles.Single().Value));
        Assert.Equal("<diagram/>", await op.GetStringAsync($"{new CimSchemeContentData().Route}?id={id}"));
        Assert.Equal(NotFound, await op.StatusAsync($"{new CimSchemeContentData().Route}?id={key}"));
        Assert.Equal(("x = 1;", true, "", false), (set.Script, set.IsEnabled, unknown.Script, unknown.IsEnabled));
        Assert.Equal(Forbidden, await op.StatusAsync($"{script}?id={id}")); // AllowScripts is admin's only
        // The admin reads the script of its own document, oikweb is refused it, and the operator
        // is refused the admin's scheme content.
        Assert.Equal(("y = 2;", Forbidden, Forbidden), ((await admin.Json<DocumentCalcScriptResponse>($"{script}?id={a}")).Script,
            await web.StatusAsync($"{script}?id={a}"), await op.StatusAsync($"{new CimSchemeContentData().Route}?id={a}")));
    }

    // An operator's scheme document of scheme s, bound to status 1:2:3 and to the parent scheme s+1, with placards and grounds on both.
    private static async Task<(Guid Doc, int Scheme)> InsertSchemeAsync()
    {
        // p = s + 1 is the parent scheme. Rows.Key stays below 2,000,000,000, so s + 1 cannot
        // overflow an int.
        var (doc, s) = (Guid.NewGuid(), Rows.Key());
        // The scheme settings give DefaultX and DefaultScale but no DefaultY, which comes back
        // null. The first binding belongs to s and names p as its parent; the second belongs to p.
        // Placards and grounds likewise have one row on s and one on p.
        await Rows.ExecAsync("""
            INSERT INTO oik_doc VALUES (@doc, 2, 'Схема', 2, NULL); INSERT INTO oik_cim_substation VALUES (@s);
            INSERT INTO oik_doc_scheme VALUES (@doc, @s, '{"DefaultX":1.5,"DefaultScale":0.5}', '{"items":[]}');
            INSERT INTO oik_sch_bindings VALUES (1, @s, 1, 10, 16908291, 1, 'own', '', @p, 1, 20, 1), (2, @p, 1, 20, 33685505, 2, 'inherited', '', NULL, NULL, NULL, 1);
            INSERT INTO oik_placards_types VALUES (@s, 'type', 1, NULL, 1);
            INSERT INTO oik_placards_active VALUES (gen_random_uuid(), @s, now(), 'op', 1, 'own', 1, 1, 0, 0, @s, 1, 10, ''), (gen_random_uuid(), @s, now(), 'op', 2, 'parent', 1, 2, 0, 0, @p, 1, 20, '');
            INSERT INTO oik_placards_permitted_grounds VALUES (@s, 1, 10, 1, 1, 0.5, 0.5), (@p, 1, 20, 2, 2, 1.5, 1.5);
            """, new { doc, s, p = s + 1 });
        return (doc, s);
    }

    [Fact]
    public async Task SchemeInfoContentBindingsPlacardsAndGrounds()
    {
        var (doc, s) = await InsertSchemeAsync();
        var op = await factory.SignInAsync("operator");
        // usesParentBindings defaults to 0; the placard and ground requests pass 1 to take in the
        // parent scheme's rows.
        async Task<T> Get<T>(EndpointDataBase data, int parents = 0) => await op.Json<T>($"{data.Route}?id={doc}&usesParentBindings={parents}");

        var info = await Get<SchemeInfoResponse>(new SchemeInfoData());
        // Bindings are read without the parents flag, yet are expected to include p's row.
        var bindings = (await Get<SchemeBindingsResponse>(new SchemeBindingsData())).Bindings.Select(b => (b.Name, b.TobScheme, b.Tma));
        var placards = (await Get<SchemePlacardsResponse>(new SchemePlacardsData(), 1)).Placards.Select(p => (p.Comment, p.TypeName));
        var grounds = (await Get<SchemePermittedGroundsResponse>(new SchemePermittedGroundsData(), 1)).PermittedGrounds.Select(g => (g.TobScheme, g.OffsetX));

        Assert.Equal((s, "Схема", true, 1.5f, (float?)null, 0.5f), (info.SchemeId, info.Name, info.IsInModel, info.DefaultX, info.DefaultY, info.DefaultScale));
        Assert.Equal("{\"items\":[]}", await op.GetStringAsync($"{new SchemeContentData().Route}?id={doc}"));
        // The viewer may not read the operator's document, so its content is refused.
        Assert.Equal(Forbidden, await (await factory.SignInAsync("viewer")).StatusAsync($"{new SchemeContentData().Route}?id={doc}"));
        Assert.Equal([("own", s, 16908291), ("inherited", s, 33685505)], bindings); // own, then inherited from the parent
        Assert.Equal([("own", null), ("parent", "type")], placards);
        // Both grounds are reported under s, the requested scheme, even the one stored on p.
        Assert.Equal([(s, 0.5), (s, 1.5)], grounds);
        // Without the flag, only the row stored on s remains.
        Assert.Single((await Get<SchemePlacardsResponse>(new SchemePlacardsData())).Placards);
        Assert.Single((await Get<SchemePermittedGroundsResponse>(new SchemePermittedGroundsData())).PermittedGrounds);
        Assert.Equal(NotFound, await op.StatusAsync($"{new SchemeInfoData().Route}?id={Guid.NewGuid()}"));
    }

    [Fact]
    public async Task SchemesAreFoundByATmAddressTheUserMayRead()
    {
        var (doc, _) = await InsertSchemeAsync();
        var route = new SchemeFindByTmAddrData().Route;
        // Signs in anew for each call and reports whether the seeded scheme is among those found.
        async Task<bool> Finds(string user, string query) =>
            (await (await factory.SignInAsync(user)).Json<SchemeFindByTmAddrResponse>($"{route}?{query}")).Schemes.Any(x => x.Id == doc);

        // The status address 1:2:3 finds the scheme for the operator. The viewer, who may not read
        // the document, does not get it. The same address asked as an analog finds nothing,
        // because the binding is on a status.
        Assert.Equal((true, false, false), (await Finds("operator", "status=1:2:3"), await Finds("viewer", "status=1:2:3"), await Finds("operator", "analog=1:2:3")));
        // An address part that is not a number is refused with BadRequest.
        Assert.Equal(BadRequest, await (await factory.SignInAsync("operator")).StatusAsync($"{route}?status=1:2:x"));
    }
}

// Rows the tests make on the test database, and short forms of the calls they make.
internal static class Rows
{
    /// <summary>
    /// Opens and disposes a connection for each call; param supplies the @ names in the SQL through
    /// Dapper.
    /// </summary>
    public static async Task ExecAsync(string sql, object? param = null)
    {
        await using var db = OikWebFactory.OpenDatabase();
        await db.ExecuteAsync(sql, param);
    }

    /// <summary>
    /// The upper bound is exclusive, so keys run from 1,000,000 to 1,999,999,999. That keeps them
    /// far from small fixed ids, and key + 1 still fits an int.
    /// </summary>
    public static int Key() => Random.Shared.Next(1_000_000, 2_000_000_000);

    /// <summary>
    /// GetFromJsonAsync throws on a non-success status. The ! only silences the compiler, so a JSON
    /// null body would still reach the caller as null.
    /// </summary>
    public static async Task<T> Json<T>(this HttpClient client, string url) => (await client.GetFromJsonAsync<T>(url))!;

    /// <summary>
    /// GetAsync does not throw on error statuses, so any code comes back for comparison.
    /// </summary>
    public static async Task<HttpStatusCode> StatusAsync(this HttpClient client, string url) => (await client.GetAsync(url)).StatusCode;

    /// <summary>
    /// Reads run one after another, so the answers keep the order of the ids.
    /// </summary>
    public static async Task<List<HttpStatusCode>> StatusesAsync(this HttpClient client, string route, params Guid[] ids)
    {
        var answers = new List<HttpStatusCode>();
        foreach (var id in ids)
            answers.Add(await client.StatusAsync($"{route}?id={id}"));
        return answers;
    }
}
