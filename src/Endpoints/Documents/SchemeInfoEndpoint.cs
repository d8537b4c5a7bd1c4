/*
 * Returns display information for a document's scheme. It reads the scheme id and optional JSON
 * extra_info from oik_doc_scheme, the name and group from oik_doc, and whether any
 * oik_cim_substation row references the scheme. The lookups run in sequence on one connection. A
 * missing scheme or document answers 404 before any response field is set.
 */
using System.Text.Json;
using Dapper;
using FastEndpoints;
using FluentValidation;
using Belbeno.Oik.Tm;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Shared.EndpointModels.Documents;

namespace Belbeno.Oik.Web.Endpoints.Documents;

public class SchemeInfoEndpoint : OikEndpoint<SchemeInfoRequest, SchemeInfoResponse>
{
  private readonly IUserInfrastructure _infr;

  public SchemeInfoEndpoint(IUserInfrastructure infr)
  {
    _infr = infr;
  }

  public class RequestValidator : Validator<SchemeInfoRequest>
  {
    public RequestValidator()
    {
      RuleFor(q => q.Id).NotNull().NotEmpty();
    }
  }

  public override void Configure()
  {
    Configure(new SchemeInfoData());
  }

  public override async Task HandleAsync(SchemeInfoRequest request, CancellationToken ct)
  {
    using var sql = _infr.CreateOikSqlConnection();
    const string q1 = "SELECT scheme_id, extra_info FROM oik_doc_scheme WHERE id = @Id";
    await sql.OpenAsync(ct);
    // With no matching row the tuple defaults to (0, null), so a schemeId of 0 means not found.
    var (schemeId, strExtraInfo) = await sql.DbConnection.QueryFirstOrDefaultAsync<(int, string?)>(q1, new { request.Id });
    if (schemeId == 0)
    {
      await Send.NotFoundAsync(ct);
      return;
    }
    var jsonExtraInfo = default(JsonSchemeExtraInfo);
    // A null or empty extra_info leaves all three defaults null. Otherwise the JSON is read with
    // default System.Text.Json options, so its property names must match DefaultX, DefaultY and
    // DefaultScale exactly, case included.
    if (!string.IsNullOrEmpty(strExtraInfo))
    {
      jsonExtraInfo = JsonSerializer.Deserialize<JsonSchemeExtraInfo>(strExtraInfo);
    }
    const string q2 = "SELECT name, group_id FROM oik_doc WHERE id = @Id";
    var (name, groupId) = await sql.DbConnection.QueryFirstOrDefaultAsync<(string?, int?)>(q2, new { request.Id });
    // A missing oik_doc row and an empty name are both treated as not found.
    if (string.IsNullOrEmpty(name))
    {
      await Send.NotFoundAsync(ct);
      return;
    }
    const string q3 = "SELECT EXISTS(SELECT 1 FROM oik_cim_substation WHERE scheme_id = @SchemeId)";
    var isInModel = await sql.DbConnection.QueryFirstOrDefaultAsync<bool>(q3, new { SchemeId = schemeId });

    Response.SchemeId = schemeId;
    Response.GroupId = groupId;
    Response.Name = name;
    Response.IsInModel = isInModel;
    Response.DefaultX = jsonExtraInfo?.DefaultX;
    Response.DefaultY = jsonExtraInfo?.DefaultY;
    Response.DefaultScale = jsonExtraInfo?.DefaultScale;
  }

  /// <summary>
  /// Shape of the extra_info JSON; any value it lacks reaches the response as null.
  /// </summary>
  private class JsonSchemeExtraInfo
  {
    public float? DefaultX { get; set; }
    public float? DefaultY { get; set; }
    public float? DefaultScale { get; set; }
  }
}
