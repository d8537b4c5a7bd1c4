/*
 * Returns a report document's name and specialty. As in the other content endpoints, the document
 * row is looked up and the user's read permission checked first. A second query then joins
 * oik_doc_report and is read into a (name, specialty) tuple. An empty name is treated as not
 * found, and a missing specialty is sent as 0.
 */
using Dapper;
using FastEndpoints;
using FluentValidation;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Models;
using Belbeno.Oik.Web.Shared.EndpointModels.Documents;

namespace Belbeno.Oik.Web.Endpoints.Documents
{
    public class ReportInfoEndpoint(IUserInfrastructure infr) : OikEndpoint<ReportInfoRequest, ReportInfoResponse>
    {
        private readonly IUserInfrastructure _infr = infr;

        public override void Configure()
        {
            Configure(new ReportInfoData());
        }

        public override async Task HandleAsync(ReportInfoRequest request, CancellationToken ct)
        {
            const string DOC_SQL = @"SELECT doc_type, name, user_id, group_id
                        FROM oik_doc AS doc
                        WHERE doc.id = @Id";
            const string SQL = @"SELECT doc.name, report.specialty
                        FROM oik_doc AS doc
                          LEFT JOIN oik_doc_report AS report ON doc.id = report.id
                        WHERE doc.id = @Id";

            using var sql = _infr.CreateOikSqlConnection();

            // execute query
            await sql.OpenAsync(ct);
            // This lookup supplies the owner and group for the permission check; its name is not
            // what gets returned.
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

            // Dapper fills the tuple by column position, so swapping the SELECT columns would swap
            // name and specialty. With no row, the default tuple (null, null) comes back.
            var (name, specialty) =
                await sql.DbConnection.QueryFirstOrDefaultAsync<(string?, int?)>(SQL, new { request.Id });
            // Example: a readable document stored with an empty name gets 404 here even though it
            // passed the permission check. A row gone since the first query also gets 404.
            if (string.IsNullOrEmpty(name))
            {
                await Send.NotFoundAsync(ct);
                return;
            }

            // send response
            Response.Name = name;
            // specialty is null when the document has no oik_doc_report row, because of the LEFT
            // JOIN, so such documents report specialty 0.
            Response.Specialty = specialty ?? 0;
        }

        ///<summary>
        /// Validates the request
        ///</summary>
        public class RequestValidator : Validator<ReportInfoRequest>
        {
            ///<summary>
            /// Validates the request
            ///</summary>
            public RequestValidator()
            {
                // NotEmpty also rejects the id type's default value, so such requests fail
                // validation before either query runs.
                RuleFor(q => q.Id).NotNull().NotEmpty();
            }
        }
    }
}
