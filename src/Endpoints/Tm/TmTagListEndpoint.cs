/*
 * Loads one saved tag list by id if the current user owns it or it is public. Its JSON column is
 * parsed into status, analog and accumulator objects, which are refreshed concurrently through the
 * data API and returned with the list name. A missing or inaccessible list gives 404, and an empty
 * or null JSON column returns just the name.
 */
using System.Text.Json;
using Dapper;
using FastEndpoints;
using FluentValidation;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Shared.EndpointModels;
using Belbeno.Oik.Web.Shared.EndpointModels.Tm;
using Mapster;

namespace Belbeno.Oik.Web.Endpoints.Tm;

/// <summary>Возвращает список тегов из заранее настроенного списка</summary>
public class TmTagListEndpoint : OikEndpoint<TmTagListRequest, TmTagListResponse>
{
    private readonly IUserInfrastructure _infr;
    private readonly IUserInfo _user;

    public TmTagListEndpoint(IUserInfrastructure infr, IUserInfo user)
    {
        _infr = infr;
        _user = user;
    }

    public override void Configure()
    {
        Configure(new TmTagListData());
    }

    public override async Task HandleAsync(TmTagListRequest request, CancellationToken ct)
    {
        await using var sql = _infr.CreateOikSqlConnection();
        await sql.OpenAsync(ct);

        // A row with a NULL ownerid makes both comparisons unknown, so the WHERE clause excludes
        // it even when ispublic is true.
        const string queryText = """
                                 SELECT name, tags
                                 FROM oik_tmtag_list
                                 WHERE (id = @Id) AND ((ownerid = @userId) OR (ownerid != @userId AND ispublic))
                                 """;
        var queryParam = new { request.Id, UserId = _user.Id };
        // With no matching row Dapper returns the default tuple, so listName is null and the check
        // below sends 404.
        var (listName, jsonTags) = await sql.DbConnection.QueryFirstOrDefaultAsync<(string, string)>(queryText, queryParam);

        // Check list name
        if (string.IsNullOrEmpty(listName))
        {
            await Send.NotFoundAsync(ct);
            return;
        }

        Response.Name = listName;

        // Check json tags
        if (!TryParseJsonTags(jsonTags, out var tmStatuses, out var tmAnalogs, out var tmAccums))
        {
            return;
        }

        // The six calls run concurrently. ToDictionary throws on a repeated key, so an address
        // listed twice in one category fails the request here.
        await Task.WhenAll
        (
            _infr.OikDataApi.UpdateStatusesPropertiesAndClassData(tmStatuses.ToDictionary(t => t.TmAddr.ToTma())),
            _infr.OikDataApi.UpdateStatuses(tmStatuses),
            _infr.OikDataApi.UpdateAnalogsPropertiesAndClassData(tmAnalogs.ToDictionary(t => t.TmAddr.ToTma())),
            _infr.OikDataApi.UpdateAnalogs(tmAnalogs),
            _infr.OikDataApi.UpdateAccumsPropertiesAndClassData(tmAccums.ToDictionary(t => t.TmAddr.ToTma())),
            _infr.OikDataApi.UpdateAccums(tmAccums)
        );

        Response.Statuses.AddRange(tmStatuses.Adapt<List<TmStatusDto>>());
        Response.Analogs.AddRange(tmAnalogs.Adapt<List<TmAnalogDto>>());
        Response.Accums.AddRange(tmAccums.Adapt<List<TmAccumDto>>());
    }

    private static bool TryParseJsonTags
    (
        string jsonTags,
        out List<TmStatus> tmStatuses,
        out List<TmAnalog> tmAnalogs,
        out List<TmAccum> tmAccums
    )
    {
        // The out lists are created first, so callers get non-null lists even when false is
        // returned.
        tmStatuses = new List<TmStatus>();
        tmAnalogs = new List<TmAnalog>();
        tmAccums = new List<TmAccum>();
        if (string.IsNullOrEmpty(jsonTags))
        {
            return false;
        }

        // Malformed JSON throws JsonException. Property matching is case-sensitive by default, so
        // keys must be exactly Statuses, Analogs and Accums.
        var tags = JsonSerializer.Deserialize<JsonTags>(jsonTags);
        if (tags == null)
        {
            return false;
        }

        // A missing category leaves its list empty. Each uint is paired with the category's type,
        // so {"Analogs":[5]} yields one analog at TmAddr(TmType.Analog, 5).
        if (tags.Statuses != null)
        {
            tmStatuses.AddRange(tags.Statuses.Select(addr => new TmStatus(new TmAddr(TmType.Status, addr))));
        }

        if (tags.Analogs != null)
        {
            tmAnalogs.AddRange(tags.Analogs.Select(addr => new TmAnalog(new TmAddr(TmType.Analog, addr))));
        }

        if (tags.Accums != null)
        {
            tmAccums.AddRange(tags.Accums.Select(addr => new TmAccum(new TmAddr(TmType.Accum, addr))));
        }

        return true;
    }

    public class RequestValidator : Validator<TmTagListRequest>
    {
        public RequestValidator()
        {
            RuleFor(q => q.Id).NotNull().NotEmpty();
        }
    }

    private class JsonTags
    {
        public List<uint> Statuses { get; set; }
        public List<uint> Analogs { get; set; }
        public List<uint> Accums { get; set; }
    }
}
