// The project's report source resolver: reads a report document's definition from oik_doc_report.
using Belbeno.Oik.Web.Interfaces;
using Dapper;
using Telerik.Reporting.Services;

namespace Belbeno.Oik.Web.Server.Reporting;

/// <summary>
/// Resolves a report id (the report document's id) to its name and the definition stored in
/// oik_doc_report.content; not a document id, no such report or no definition → null.
/// </summary>
public class OikReportSourceResolver : IReportSourceResolver
{
    private readonly IUserInfrastructure _infr;

    public OikReportSourceResolver(IUserInfrastructure infr)
    {
        _infr = infr;
    }

    public async Task<ReportSource?> ResolveAsync(string report, CancellationToken ct)
    {
        if (!Guid.TryParse(report, out var id))
        {
            return null;
        }

        const string SQL = """
                           SELECT doc.name, report.content
                           FROM oik_doc AS doc
                             JOIN oik_doc_report AS report ON report.id = doc.id
                           WHERE doc.id = @Id
                           """;
        using var sql = _infr.CreateOikSqlConnection();
        await sql.OpenAsync(ct);
        var row = await sql.DbConnection.QueryFirstOrDefaultAsync<ReportRow>(
            new CommandDefinition(SQL, new { Id = id }, cancellationToken: ct));
        return row?.Content is null ? null : new ReportSource(row.Name ?? "", row.Content);
    }

    private sealed class ReportRow
    {
        public string? Name { get; set; }

        public byte[]? Content { get; set; }
    }
}
