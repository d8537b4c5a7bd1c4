/*
 * Lists the documents the current user may see, with their tags, ordered by name. Filtering
 * happens in SQL: three permission flags are computed from the user and the security config and
 * bound as boolean parameters next to the user's id and group. A row is returned when any WHERE
 * branch holds. Tags are aggregated per document in a subquery, so each document appears once.
 */
using Dapper;
using FastEndpoints;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Models;
using Belbeno.Oik.Web.Shared.EndpointModels.Documents;
using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.Endpoints.Documents
{
    public class DocumentCatalogEndpoint(IUserInfrastructure infr, IUserInfo user, SecurityConfig securityConfig)
        : OikEndpointWithoutRequest<DocumentCatalogResponse>
    {
        private readonly IUserInfrastructure _infr = infr;
        private readonly SecurityConfig _securityConfig = securityConfig;
        private readonly IUserInfo _user = user;

        public override void Configure()
        {
            Configure(new DocumentCatalogData());
        }

        /// <summary>
        /// In the WHERE clause, CanReadAll admits every row, CanReadCollective admits rows with no
        /// user and no group, CanReadGroup admits rows in the user's group, and a row owned by the
        /// user is admitted whatever the flags. Example: a user in group 5 with only the group flag
        /// sees group 5 documents plus their own, but not collective ones. A null GroupId never
        /// equals group_id, so that branch adds nothing.
        /// </summary>
        public override async Task HandleAsync(CancellationToken ct)
        {
            // SQL to fetch all documents according to current user permissions
            const string SQL = @"SELECT id, doc_type, name, user_id, group_id, t.tags
                            FROM oik_doc
                              LEFT JOIN (
                                  SELECT doc_id, array_agg(tag ORDER BY tag) AS tags
                                  FROM oik_doc_tags
                                  GROUP BY (doc_id)
                              ) t ON id = t.doc_id
                            WHERE (@CanReadAll) OR 
                                  (@CanReadCollective AND user_id IS NULL AND group_id IS NULL) OR
                                  (@CanReadGroup AND group_id = @GroupId) OR
                                  (user_id = @UserId)
                            ORDER BY name";

            // prepare request parameters
            var obj = new
            {
                UserId = _user.Id,
                GroupId = _user.GroupId,
                CanReadAll = _user.Can(UserPermissions.CanReadAllDocuments, _securityConfig),
                CanReadCollective = _user.Can(UserPermissions.CanReadCollectiveDocuments, _securityConfig),
                CanReadGroup = _user.Can(UserPermissions.CanReadGroupDocuments, _securityConfig)
            };

            // The connection is disposed when the handler returns, after the rows have been copied
            // into the response.
            using var sql = _infr.CreateOikSqlConnection();

            // execute query
            await sql.OpenAsync(ct);
            // Because of the LEFT JOIN, documents with no rows in oik_doc_tags come back with null
            // tags. Each non-empty tag array is sorted alphabetically by array_agg.
            var docs = await sql.DbConnection.QueryAsync<DocumentCatalogResponse.Dto>(SQL, obj);

            // send response
            Response.Documents.AddRange(docs);
        }
    }
}
