/*
 * Returns the calculation script and its enabled flag stored in oik_doc_calc_scripts under the
 * request id. The same id is first looked up in oik_doc on the same connection. If a document row
 * exists and the current user may not read it, the call ends with 403 before the script is read.
 * When no script row exists, the caller gets an empty, disabled script instead of a 404.
 */
using Dapper;
using FastEndpoints;
using FluentValidation;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Shared.EndpointModels.Documents;

namespace Belbeno.Oik.Web.Endpoints.Documents
{
    /// <summary>
    /// Looks up one calculation script by id, after the same document read check as the content
    /// endpoints when the document is known.
    /// </summary>
    public class DocumentCalcScriptEndpoint : OikEndpoint<DocumentCalcScriptRequest, DocumentCalcScriptResponse>
    {
        private readonly IUserInfrastructure _infr;

        public DocumentCalcScriptEndpoint(IUserInfrastructure infr)
        {
            _infr = infr;
        }

        public override void Configure()
        {
            Configure(new DocumentCalcScriptData());
        }

        public override async Task HandleAsync(DocumentCalcScriptRequest request, CancellationToken ct)
        {
            const string DOC_SQL = @"SELECT doc_type, name, user_id, group_id
                                FROM oik_doc AS doc
                                WHERE doc.id = @Id";
            const string SQL = @"SELECT script, is_enabled
                                FROM oik_doc_calc_scripts
                                WHERE id = @Id";

            using var sql = _infr.CreateOikSqlConnection();

            await sql.OpenAsync(ct);
            // Only user_id and group_id matter here; doc_type and name are read into the shared
            // DocumentResponse shape but not used.
            var doc = await sql.DbConnection.QueryFirstOrDefaultAsync<DocumentResponse>(DOC_SQL, new { request.Id });
            // The permission check runs only when a document row was found, so an id with no
            // oik_doc row still goes on to the script query.
            if (doc is not null && !Resolve<IUserInfo>().CanReadDocument(doc.UserId, doc.GroupId, Resolve<SecurityConfig>()))
            {
                await Send.ForbiddenAsync(ct);
                return;
            }

            var obj = new
            {
                request.Id
            };
            var script = await sql.DbConnection.QueryFirstOrDefaultAsync<DocumentCalcScriptResponse>(SQL, obj);
            // Example: with no script row for the id the response is Script "" and IsEnabled
            // false, sent as a normal result.
            Response = script ?? new DocumentCalcScriptResponse { Script = String.Empty, IsEnabled = false };
        }

        ///<summary>
        /// Validates the request
        ///</summary>
        public class RequestValidator : Validator<DocumentCalcScriptRequest>
        {
            ///<summary>
            /// Validates the request
            ///</summary>
            public RequestValidator()
            {
                // NotEmpty also rejects the type's default value, so an unset id fails validation
                // before HandleAsync runs.
                RuleFor(q => q.Id).NotNull().NotEmpty();
            }
        }
    }
}
