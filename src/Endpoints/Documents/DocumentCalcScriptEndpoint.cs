using Dapper;
using FastEndpoints;
using FluentValidation;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Shared.EndpointModels.Documents;

namespace Belbeno.Oik.Web.Endpoints.Documents // Namespace should match the generated requests location ("Documents") + "." (so "Endpoints.Documents")
{
    /// <summary>
    /// Looks up one calculation script by id; the document rights that the content endpoints check
    /// are not checked here.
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
            const string SQL = @"SELECT script, is_enabled
                                FROM oik_doc_calc_scripts
                                WHERE id = @Id";

            using var sql = _infr.CreateOikSqlConnection();

            await sql.OpenAsync(ct);
            var obj = new
            {
                request.Id
            };
            // QueryFirstOrDefault takes only the first row, so if the id were ever duplicated
            // every later row would be ignored.
            var script = await sql.DbConnection.QueryFirstOrDefaultAsync<DocumentCalcScriptResponse>(SQL, obj);
            // An unknown id is answered with an empty, disabled script rather than 404, so callers
            // cannot tell a missing script from an empty disabled one.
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
                RuleFor(q => q.Id).NotNull().NotEmpty();
            }
        }
    }
}
