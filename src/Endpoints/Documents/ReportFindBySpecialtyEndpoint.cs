/*
 * Finds documents of one fixed doc_type whose oik_doc_report row has the requested specialty,
 * ordered by name. Unlike the catalog, permissions are applied in memory after the query. Every
 * matching row is fetched, and only those the user may read, judged by owner and group, are added
 * to the response. An unknown specialty or an unreadable match gives an empty list, not an error.
 */
using Dapper;
using FastEndpoints;
using FluentValidation;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Models;
using Belbeno.Oik.Web.Shared.EndpointModels.Documents;

namespace Belbeno.Oik.Web.Endpoints.Documents
{
    public class ReportFindBySpecialtyEndpoint(IUserInfrastructure infr, IUserInfo user
        , SecurityConfig securityConfig)
        : OikEndpoint<ReportFindBySpecialtyRequest, ReportFindBySpecialtyResponse>
    {
        private readonly IUserInfrastructure _infr = infr;
        private readonly SecurityConfig _securityConfig = securityConfig;
        private readonly IUserInfo _user = user;

        public override void Configure()
        {
            Configure(new ReportFindBySpecialtyData());
        }

        public override async Task HandleAsync(ReportFindBySpecialtyRequest request, CancellationToken ct)
        {
            // The WHERE test on report.specialty drops documents with no report row, because a
            // null specialty never equals the parameter. That makes this LEFT JOIN act like an
            // inner join.
            const string SQL = @"SELECT doc.id, doc.name, doc.user_id, doc.group_id
                        FROM oik_doc AS doc
                          LEFT JOIN oik_doc_report AS report ON doc.id = report.id
                        WHERE (doc.doc_type = @DocType) AND (report.specialty = @Specialty)
                        ORDER BY doc.name";
            // The fixed doc_type is bound as a parameter alongside the specialty, so only rows of
            // that single type are considered.
            var obj = new
            {
                request.Specialty,
                DocType = 3
            };

            using var sql = _infr.CreateOikSqlConnection();

            // execute query
            await sql.OpenAsync(ct);
            // All matching rows are loaded before filtering, so the work done grows with the
            // number of matches, not with how many the user can read.
            var docs = await sql.DbConnection.QueryAsync<ReportFindBySpecialtyResponse.Dto>(SQL, obj);

            // send response
            Response.Reports.AddRange(docs.Where(rep => _user.CanReadDocument(rep.UserId, rep.GroupId, _securityConfig)));
        }

        ///<summary>
        /// Validates the request
        ///</summary>
        public class RequestValidator : Validator<ReportFindBySpecialtyRequest>
        {
            ///<summary>
            /// Validates the request
            ///</summary>
            public RequestValidator()
            {
                // NotEmpty also rejects the specialty type's default value, so such requests fail
                // validation and no query runs.
                RuleFor(q => q.Specialty).NotNull().NotEmpty();
            }
        }
    }
}
