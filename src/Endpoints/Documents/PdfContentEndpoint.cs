/*
 * Sends a document's stored PDF as raw bytes. On one connection it first reads the document's
 * owner and group, then checks the user's read permission, and only then loads the content. A
 * missing document gives 404, a denied one 403, and a document with no PDF stored 404. The bytes
 * go out with the endpoint's ResponseType as content type.
 */
using Dapper;
using FastEndpoints;
using FluentValidation;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Models;
using Belbeno.Oik.Web.Shared.EndpointModels.Documents;

namespace Belbeno.Oik.Web.Endpoints.Documents
{
    public class PdfContentEndpoint : OikEndpointWithBytesResponse<PdfContentRequest>
    {
        private readonly IUserInfrastructure _infr;

        public PdfContentEndpoint(IUserInfrastructure infr)
        {
            _infr = infr;
        }

        public override void Configure()
        {
            Configure(new PdfContentData());
        }

        public override async Task HandleAsync(PdfContentRequest request, CancellationToken ct)
        {
            // The metadata query runs first so that no content bytes are loaded for ids the user
            // may not read.
            const string DOC_SQL = @"SELECT doc_type, name, user_id, group_id
                        FROM oik_doc AS doc
                        WHERE doc.id = @Id";
            // The LEFT JOIN keeps the document row when no oik_doc_pdf entry exists, giving a null
            // content column instead of no row.
            const string SQL = @"SELECT content
                        FROM oik_doc AS doc
                          LEFT JOIN oik_doc_pdf AS pdf ON doc.id = pdf.id
                        WHERE doc.id = @Id";

            using var sql = _infr.CreateOikSqlConnection();

            // execute query
            await sql.OpenAsync(ct);
            // A null result means no oik_doc row has this id, which answers 404 before any
            // permission lookup.
            var doc = await sql.DbConnection.QueryFirstOrDefaultAsync<DocumentResponse>(DOC_SQL, new { request.Id });
            if (doc is null)
            {
                await Send.NotFoundAsync(ct);
                return;
            }

            // check user permissions
            if (!Resolve<IUserInfo>().CanReadDocument(doc.UserId, doc.GroupId, Resolve<SecurityConfig>()))
            {
                // Refusal ends the request here, so the content query below runs only for readable
                // documents.
                await Send.ForbiddenAsync(ct);
                return;
            }

            // Reading as byte[]? makes both no row and a null content column come back as null for
            // the check below.
            var content = await sql.DbConnection.QueryFirstOrDefaultAsync<byte[]?>(SQL, new { request.Id });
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
        public class RequestValidator : Validator<PdfContentRequest>
        {
            ///<summary>
            /// Validates the request
            ///</summary>
            public RequestValidator()
            {
                // NotEmpty also rejects the id type's default value, so such requests fail
                // validation before the database is opened.
                RuleFor(q => q.Id).NotNull().NotEmpty();
            }
        }
    }
}
