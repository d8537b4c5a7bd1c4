/*
 * Returns one document's type, name, owner and group by id. The row is read first, so a missing id
 * gives 404. Only then is the user's read permission checked against the row's owner and group,
 * giving 403 on refusal. On success the queried row itself is the response.
 */
using Dapper;
using FastEndpoints;
using FluentValidation;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Models;
using Belbeno.Oik.Web.Shared.EndpointModels.Documents;

namespace Belbeno.Oik.Web.Endpoints.Documents
{
    public class DocumentEndpoint(IUserInfrastructure infr, IUserInfo user, SecurityConfig securityConfig)
        : OikEndpoint<DocumentRequest, DocumentResponse>
    {
        private readonly IUserInfrastructure _infr = infr;
        private readonly SecurityConfig _securityConfig = securityConfig;
        private readonly IUserInfo _user = user;

        public override void Configure()
        {
            Configure(new DocumentData());
        }

        public override async Task HandleAsync(DocumentRequest request, CancellationToken ct)
        {
            const string SQL = @"SELECT doc_type, name, user_id, group_id
                        FROM oik_doc AS doc
                        WHERE doc.id = @Id";

            using var sql = _infr.CreateOikSqlConnection();

            // execute query
            await sql.OpenAsync(ct);
            // QueryFirstOrDefault yields null when no oik_doc row has this id, and that null
            // drives the 404 below.
            var result = await sql.DbConnection.QueryFirstOrDefaultAsync<DocumentResponse>(SQL, new { request.Id });
            if (result is null)
            {
                await Send.NotFoundAsync(ct);
                return;
            }

            // check user permissions
            if (!_user.CanReadDocument(result.UserId, result.GroupId, _securityConfig))
            {
                await Send.ForbiddenAsync(ct);
                return;
            }

            Response = result;
        }

        ///<summary>
        /// Validates the request
        ///</summary>
        public class RequestValidator : Validator<DocumentRequest>
        {
            ///<summary>
            /// Validates the request
            ///</summary>
            public RequestValidator()
            {
                // NotEmpty also rejects the id type's default value, so such requests fail
                // validation before any query runs.
                RuleFor(q => q.Id).NotNull().NotEmpty();
            }
        }
    }
}
