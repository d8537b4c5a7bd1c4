/*
 * Sends a document's stored Excel dashboard file as raw bytes. When the ExcelDashboard feature is
 * disabled, every request gets 404 before the database is touched. Otherwise one connection runs
 * the metadata lookup, the read-permission check and the content lookup in that order. A missing
 * document gives 404, a denied one 403, and a document with no stored content 404.
 */
using Dapper;
using FastEndpoints;
using FluentValidation;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Models;
using Belbeno.Oik.Web.Shared.EndpointModels.Documents;
using Belbeno.Oik.Web.Shared.Feature;

namespace Belbeno.Oik.Web.Endpoints.Documents
{
    public class ExcelDashboardContentEndpoint : OikEndpointWithBytesResponse<ExcelDashboardContentRequest>
    {
        private readonly IUserInfrastructure _infr;

        public ExcelDashboardContentEndpoint(IUserInfrastructure infr)
        {
            _infr = infr;
        }

        public override void Configure()
        {
            Configure(new ExcelDashboardContentData());
        }

        public override async Task HandleAsync(ExcelDashboardContentRequest request, CancellationToken ct)
        {
            // Checked before any query, so with the feature off every id answers 404, whether or
            // not the document exists.
            if (ExcelDashboard.IsDisabled)
            {
                await Send.NotFoundAsync(ct);
                return;
            }

            // This lookup supplies the owner and group for the permission check; the content
            // itself is not read until that check passes.
            const string DOC_SQL = @"SELECT doc_type, name, user_id, group_id
                    FROM oik_doc AS doc
                    WHERE doc.id = @Id";
            // The LEFT JOIN yields a row with null content when the document exists but has no
            // dashboard entry, so that case ends in the same null check as a missing row.
            const string SQL = @"SELECT content
                    FROM oik_doc AS doc LEFT JOIN oik_doc_excel_dashboard AS xlsx ON doc.id = xlsx.id
                    WHERE doc.id = @Id";

            using var sql = _infr.CreateOikSqlConnection();

            // execute query
            await sql.OpenAsync(ct);
            var doc = await sql.DbConnection.QueryFirstOrDefaultAsync<DocumentResponse>(DOC_SQL, new { request.Id });
            if (doc is null)
            {
                await Send.NotFoundAsync(ct);
                return;
            }

            // check user permissions
            if (!Resolve<IUserInfo>().CanReadDocument(doc.UserId, doc.GroupId, Resolve<SecurityConfig>()))
            {
                await Send.ForbiddenAsync(ct);
                return;
            }

            // Reading as byte[]? makes both no row and a null column come back as null.
            var content = await sql.DbConnection.QueryFirstOrDefaultAsync<byte[]?>(SQL, new { request.Id });
            // Example: a readable document with no oik_doc_excel_dashboard row reaches this branch
            // and answers 404, not an empty file.
            if (content is null)
            {
                await Send.NotFoundAsync(ct);
                return;
            }

            // send response
            await Send.BytesAsync(content, contentType: ResponseType, cancellation: ct);
        }

        ///<summary>
        /// Validates the request
        ///</summary>
        public class RequestValidator : Validator<ExcelDashboardContentRequest>
        {
            ///<summary>
            /// Validates the request
            ///</summary>
            public RequestValidator()
            {
                // NotEmpty also rejects the id type's default value, so such requests never reach
                // the feature or database checks.
                RuleFor(q => q.Id).NotNull().NotEmpty();
            }
        }
    }
}
