/*
 * Returns the active placards of a scheme, optionally including placards on parent objects bound
 * into it. The document id is first turned into its scheme_id, and a zero result ends the handler
 * with an empty list. Direct placards are read ordered by type priority, then creation time. When
 * UsesParentBindings is positive, a second query with the same ordering appends the parent
 * placards. The list is therefore two sorted runs, not one merged order.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

using Dapper;

using FastEndpoints;
using FluentValidation;

using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Shared.EndpointModels.Documents;

namespace Belbeno.Oik.Web.Endpoints.Documents;

/// <summary>
/// Конечная точка получения плакатов указанной схемы
/// </summary>
public class SchemePlacardsEndpoint : OikEndpoint<SchemePlacardsRequest, SchemePlacardsResponse>
  {
  private readonly IUserInfrastructure _infr;
  /// <summary>
  /// "Внедрение" зависимостей через конструктор 
  /// </summary>
  /// <param name="infr">Инфраструктура управления пользователями</param>
  public SchemePlacardsEndpoint(
    IUserInfrastructure infr)
    {
    _infr = infr;
    }


  /// <inheritdoc />
  public override void Configure()
    {
    Configure(new SchemePlacardsData());
    }

  /// <inheritdoc />
  public override async Task HandleAsync(SchemePlacardsRequest request, CancellationToken ct)
    {
    using var sql = _infr.CreateOikSqlConnection();
    await sql.OpenAsync(ct);


    // найти идентификатор компоновки
    var sqlQuery = "SELECT scheme_id FROM oik_doc_scheme WHERE id = @Id";

    var parameters = new
                     {
                     request.Id
                     };

    // If no row matches, the int default 0 is returned, which the next check treats as no scheme.
    var schemeId = await sql.DbConnection.QueryFirstOrDefaultAsync<int>(sqlQuery, parameters);

    if (schemeId == 0)
      {
      return;
      }


    // Собственно решение. Получить привязки плакатов для схемы, плакаты всех типов
    sqlQuery = @"SELECT pl.id, pl.type_id, pl.created_time, pl.operator, pl.index, pl.comment, 
                               pl.scale, pl.position, pl.offset_x, pl.offset_y,
                               pl.tob_scheme, pl.tob_object
                        FROM oik_placards_active AS pl
                          INNER JOIN oik_placards_types AS t ON t.id = pl.type_id
                        WHERE pl.tob_scheme = @SchemeId
                        ORDER BY t.priority, pl.created_time";

    var parameters1 = new
                     {
                     SchemeId = schemeId
                     };

    // The inner join with oik_placards_types drops placards whose type_id has no type row. Here it
    // supplies t.priority for the ordering, and this query selects no type name.
    var placards = await sql.DbConnection.QueryAsync<SchemePlacardsResponse.Dto>(sqlQuery, parameters1);
    Response.Placards.AddRange(placards);


    // "is > 0" excludes null, zero and negative values.
    if (request.UsesParentBindings is > 0) // запросить также плакаты привязанные к родительским схемам
      {
      // The placard's scheme and object must equal a binding's parent_scheme and parent_object.
      // Unlike grounds, no type column is compared. The binding's tob_scheme and tob_object
      // replace the placard's own in the output. This query also returns t.name as type_name,
      // which the direct query does not.
      sqlQuery = @"SELECT pl.id, pl.type_id, pl.created_time, pl.operator, pl.index, pl.comment, 
                                       pl.scale, pl.position, pl.offset_x, pl.offset_y,
                                       b.tob_scheme, b.tob_object, 
                                       t.name AS type_name
                                FROM oik_placards_active AS pl
                                  INNER JOIN oik_sch_bindings AS b ON pl.tob_scheme = b.parent_scheme AND pl.tob_object = b.parent_object
                                  INNER JOIN oik_placards_types AS t ON t.id = pl.type_id
                                WHERE b.tob_scheme = @SchemeId
                                ORDER BY t.priority, pl.created_time";

      var parameters2 = new
                       {
                       SchemeId = schemeId
                       };

      var parentPlacards = await sql.DbConnection.QueryAsync<SchemePlacardsResponse.Dto>(sqlQuery, parameters2);
      // Parent placards follow every direct placard. For example, a direct placard of low priority
      // still comes before a parent placard of higher priority.
      Response.Placards.AddRange(parentPlacards);
      }
    }

  /// <inheritdoc />
  public class RequestValidator : Validator<SchemePlacardsRequest>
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
