/*
 * Returns a scheme document's stored JSON content as a string body. On one connection the handler
 * first reads the document's user and group to check read access, then reads content_json with a
 * second query. It answers 403 when reading is not allowed and 404 when there is no content.
 */
using System.Linq.Expressions;
using System.Threading.Tasks;

using Dapper;
using FastEndpoints;
using FluentValidation;

using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Shared.EndpointModels.Documents;

namespace Belbeno.Oik.Web.Endpoints.Documents;

/// <summary>
/// Конечная точка получения содержимого схемы
/// </summary>
public class SchemeContentEndpoint : OikEndpointWithBytesResponse<SchemeContentRequest>
  {
  private readonly IUserInfrastructure _infr;
  /// <summary>
  /// "Внедрение" зависимостей через конструктор 
  /// </summary>
  /// <param name="infr">Инфраструктура управления пользователями</param>
  // ReSharper disable once ConvertToPrimaryConstructor
  public SchemeContentEndpoint(
    IUserInfrastructure infr)
    {
    _infr = infr;
    }


  /// <inheritdoc />
  public override void Configure()
    {
    Configure(new SchemeContentData());
    }

  /// <inheritdoc />
  public override async Task HandleAsync(SchemeContentRequest request, CancellationToken ct)
    {
    using var sql = _infr.CreateOikSqlConnection();
    await sql.OpenAsync(ct);

    const string docQuery = @"SELECT doc_type, name, user_id, group_id
                        FROM oik_doc AS doc
                        WHERE doc.id = @Id";
    var doc = await sql.DbConnection.QueryFirstOrDefaultAsync<DocumentResponse>(docQuery, new { request.Id });
    // When no document row matches, doc is null and the access check is skipped. The content query
    // below then finds no row, so the client gets 404 rather than 403.
    if (doc is not null && !Resolve<IUserInfo>().CanReadDocument(doc.UserId, doc.GroupId, Resolve<SecurityConfig>()))
      {
      await Send.ForbiddenAsync(ct);
      return;
      }

    var sqlQuery = @"SELECT content_json
                        FROM oik_doc AS doc
                          LEFT JOIN oik_doc_scheme AS sch ON doc.id = sch.id
                        WHERE doc.id = @Id";


    var parameters = new
                     {
                     request.Id
                     };

    var r = await sql.DbConnection.QueryFirstOrDefaultAsync<string?>(sqlQuery, parameters);
    // The LEFT JOIN keeps the document row even without a scheme row. content_json is then null
    // and is answered with 404, the same as a missing document.
    if (r is null)
      {
      await Send.NotFoundAsync(ct);
      return;
      }

    // The JSON text is sent unchanged with status 200.
    await Send.StringAsync(r, 200, ResponseType, ct);
    }

  /// <inheritdoc />
  public class RequestValidator : Validator<SchemeContentRequest>
    {
    /// <inheritdoc />
    public RequestValidator()
      {
      // A request with a null or empty Id is rejected before HandleAsync runs.
      RuleFor(q => q.Id)
        .NotNull()
        .NotEmpty();
      }
    }
  }
