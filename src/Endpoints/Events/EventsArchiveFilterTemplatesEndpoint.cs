/*
 * Lists the stored event-archive filter templates, chosen from oik_itembyguid_withname by their
 * content type. It returns them with unlocked templates first, and each group is ordered by
 * OrderIx. The connection is opened per request and disposed when the handler returns.
 */
using Dapper;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Models;
using Belbeno.Oik.Web.Shared.EndpointModels.Events;

namespace Belbeno.Oik.Web.Endpoints.Events
{
    public class EventsArchiveFilterTemplatesEndpoint : OikEndpointWithoutRequest<EventsArchiveFilterTemplatesResponse>
    {
        private readonly IUserInfrastructure _infr;

        public EventsArchiveFilterTemplatesEndpoint(IUserInfrastructure infr)
        {
            _infr = infr;
        }

        public override void Configure()
        {
            Configure(new EventsArchiveFilterTemplatesData());
        }

        public override async Task HandleAsync(CancellationToken ct)
        {
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync(ct);

            var sqlQuery = "SELECT id, name, locked, xmlcontent, ownerid, orderix, json1 FROM oik_itembyguid_withname \r\n" +
                        "WHERE contenttype=@ContentType";
            var sqlParams = new { ContentType = ItemContent.IsArchiveEventsFilterTemplate };

            var dtoEnumerable = await sql.DbConnection.QueryAsync<EventsArchiveFilterTemplatesResponse.Dto>(sqlQuery, sqlParams);

            if (dtoEnumerable == null)
            {
                await Send.ErrorsAsync(500, ct);
                return;
            }

            // сортировка - сначала шаблоны, созданные пользователем
            var dtoList = dtoEnumerable.ToList();
            // The list is sorted in memory after loading, because the SQL query has no ORDER BY.
            dtoList.Sort((it1, it2) =>
            {
                // false (unlocked) sorts before true (locked).
                int cmp = it1.IsLocked.CompareTo(it2.IsLocked);
                // Example: (unlocked, 5), (locked, 1), (unlocked, 2) sort to (unlocked, 2),
                // (unlocked, 5), (locked, 1). The locked flag outweighs any OrderIx.
                if (cmp == 0)
                {
                    // флаг совпал, сравниваем порядковый номер
                    cmp = it1.OrderIx.CompareTo(it2.OrderIx);
                }
                return cmp;
            });
            Response.Templates.AddRange(dtoList);
        }
    }
}
