/*
 * Returns the id, name and public flag of every tag list the current user owns or that is public,
 * ordered by name. Dapper maps the query rows straight into response DTOs.
 */
using Dapper;
using FastEndpoints;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Shared;
using Belbeno.Oik.Web.Shared.EndpointModels.Tm;

namespace Belbeno.Oik.Web.Endpoints.Tm;

/// <summary>Возвращает список наборов телеизмерений</summary>
public class TmTagListsEndpoint : OikEndpointWithoutRequest<TmTagListsResponse>
{
    private readonly IUserInfrastructure _infr;
    private readonly IUserInfo _user;

    public TmTagListsEndpoint(IUserInfrastructure infr, IUserInfo user)
    {
        _infr = infr;
        _user = user;
    }

    public override void Configure()
    {
        Configure(new TmTagListsData());
    }

    public override async Task HandleAsync(CancellationToken ct)
    {
        await using var sql = _infr.CreateOikSqlConnection();
        await sql.OpenAsync(ct);

        // The visibility rule matches the single-list endpoint, so each list shown here can also
        // be opened by id there.
        const string queryText = """
                                 SELECT id, name, ispublic
                                 FROM oik_tmtag_list
                                 WHERE (ownerid = @userId) OR (ownerid != @userId AND ispublic)
                                 ORDER BY name
                                 """;
        var requestParams = new { UserId = _user.Id };
        // Dapper fills the DTOs by matching the selected column names to their properties.
        var lists = await sql.DbConnection
            .QueryAsync<TmTagListsResponse.Dto>(queryText, requestParams);
        Response.Lists.AddRange(lists);
    }
}
