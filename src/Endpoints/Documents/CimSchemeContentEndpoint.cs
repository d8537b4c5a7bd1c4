/*
 * Serves the diagram_data text stored for a document id. One SQL connection is opened per request
 * and used for two queries in order. The oik_doc row supplies the owner and group for the read
 * check. The oik_doc_me row then supplies the diagram text, which is sent with status 200 and the
 * endpoint's ResponseType.
 */
using Dapper;
using FastEndpoints;
using FluentValidation;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Shared.EndpointModels.Documents;
using System.Net.Mime;

namespace Belbeno.Oik.Web.Endpoints.Documents
{
    /// <summary>
    /// Returns a stored scheme diagram as text, 403 when the user may not read its document, or 404
    /// when no row has the id.
    /// </summary>
    public class CimSchemeContentEndpoint : OikEndpointWithBytesResponse<CimSchemeContentRequest>
    {
        private readonly IUserInfrastructure _infr;

        public CimSchemeContentEndpoint(IUserInfrastructure infr)
        {
            _infr = infr;
        }

        public override void Configure()
        {
            Configure(new CimSchemeContentData());
        }

        public override async Task HandleAsync(CimSchemeContentRequest request, CancellationToken ct)
        {
            // The connection is disposed when HandleAsync returns, on every path, including the
            // early 403 and 404 returns.
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync(ct);
            var doc = await sql.DbConnection.QueryFirstOrDefaultAsync<DocumentResponse>(
                "SELECT doc_type, name, user_id, group_id FROM oik_doc WHERE id = @Id", new { request.Id });
            // Resolve takes the current user info and the security config from the request
            // services. A denied read ends the request before the diagram query runs.
            if (doc is not null && !Resolve<IUserInfo>().CanReadDocument(doc.UserId, doc.GroupId, Resolve<SecurityConfig>()))
            {
                await Send.ForbiddenAsync(ct);
                return;
            }
            var sqlQuery = "SELECT diagram_data\r\n" +
                        "FROM oik_doc_me\r\n" +
                        "WHERE id = @Id";
            var sqlParams = new { request.Id };
            var diagramData = await sql.DbConnection.QueryFirstOrDefaultAsync<string>(sqlQuery, sqlParams);
            // A missing oik_doc_me row and a null diagram_data value both come back as null, so
            // both answer 404.
            if (diagramData == null)
            {
                await Send.NotFoundAsync(ct);
                return;
            }
            await Send.StringAsync(diagramData, 200, ResponseType, ct);
        }

        public class RequestValidator : Validator<CimSchemeContentRequest>
        {
            public RequestValidator()
            {
                RuleFor(q => q.Id).NotNull().NotEmpty();
            }
        }
    }
}
