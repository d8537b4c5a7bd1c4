// The project's report source resolver: reads a report document's definition from oik_doc_report.
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Models;
using Belbeno.Oik.Web.Shared.Models;
using Dapper;
using Telerik.Reporting.Services;

namespace Belbeno.Oik.Web.Server.Reporting;

/// <summary>
/// Resolves a report id (the report document's id) to its name and the definition stored in
/// oik_doc_report.content, through the requesting user's connection and with the rules of the report
/// endpoints (AllowReports, document read rights). Not a document id, no such report, no definition,
/// no valid connection or no right → null (the controller answers 404).
/// </summary>
public class OikReportSourceResolver(IUserConnection connection, SecurityConfig securityConfig) : IReportSourceResolver
{
    public async Task<ReportSource?> ResolveAsync(string report, CancellationToken ct)
    {
        var user = connection.UserInfo;
        if (!connection.IsValid || !user.Can(UserPermissions.AllowReports, securityConfig) || !Guid.TryParse(report, out var id))
        {
            return null;
        }

        const string SQL = """
                           SELECT doc.name, doc.user_id, doc.group_id, report.content
                           FROM oik_doc AS doc
                             JOIN oik_doc_report AS report ON report.id = doc.id
                           WHERE doc.id = @Id
                           """;
        using var sql = connection.UserInfrastructure.CreateOikSqlConnection();
        await sql.OpenAsync(ct);
        var row = await sql.DbConnection.QueryFirstOrDefaultAsync<ReportRow>(
            new CommandDefinition(SQL, new { Id = id }, cancellationToken: ct));
        return row?.Content is null || !user.CanReadDocument(row.UserId, row.GroupId, securityConfig)
            ? null
            : new ReportSource(row.Name ?? "", row.Content);
    }

    private sealed class ReportRow
    {
        public string? Name { get; set; }

        public int? UserId { get; set; }

        public int? GroupId { get; set; }

        public byte[]? Content { get; set; }
    }
}
