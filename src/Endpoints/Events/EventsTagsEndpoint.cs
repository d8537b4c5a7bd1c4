/*
 * Returns every row of oik_event_log_tags as id, name and order index, with the ordering done by
 * order_ix in SQL.
 */
using Dapper;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Shared.EndpointModels.Events;

namespace Belbeno.Oik.Web.Endpoints.Events
{
    public class EventsTagsEndpoint : OikEndpointWithoutRequest<EventsTagsResponse>
    {
        private readonly IUserInfrastructure _infr;

        public EventsTagsEndpoint(IUserInfrastructure infr)
        {
            _infr = infr;
        }

        public override void Configure()
        {
            Configure(new EventsTagsData());
        }

        public override async Task HandleAsync(CancellationToken ct)
        {
            // The connection is opened before the query and disposed when the handler returns.
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync(ct);

            string sqlQuery = "SELECT id, name, order_ix\r\n" +
                            "FROM oik_event_log_tags\r\n" +
                            "ORDER BY order_ix";
            var dtoEnumerable = await sql.DbConnection.QueryAsync<EventsTagsResponse.Dto>(sqlQuery);

            // The tags keep the database order, with no sorting in code. An empty table gives an
            // empty Tags list.
            Response.Tags.AddRange(dtoEnumerable);
        }
    }
}
