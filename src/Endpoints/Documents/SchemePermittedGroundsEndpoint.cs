/*
 * Returns a scheme's permitted grounds, optionally together with those reached through parent
 * bindings. The document id is first turned into its scheme_id, and a zero result ends the handler
 * with nothing added. Grounds bound directly to the scheme are added first. When
 * UsesParentBindings is positive, grounds matched through oik_sch_bindings are appended after
 * them.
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
/// Конечная точка получения допустимых оснований указанной схемы
/// </summary>
public class SchemePermittedGroundsEndpoint : OikEndpoint<SchemePermittedGroundsRequest, SchemePermittedGroundsResponse>
  {
  private readonly IUserInfrastructure _infr;
  /// <summary>
  /// "Внедрение" зависимостей через конструктор 
  /// </summary>
  /// <param name="infr">Инфраструктура управления пользователями</param>
  public SchemePermittedGroundsEndpoint(
    IUserInfrastructure infr)
    {
    _infr = infr;
    }


  /// <inheritdoc />
  public override void Configure()
    {
    Configure(new SchemePermittedGroundsData());
    }

  /// <inheritdoc />
  public override async Task HandleAsync(SchemePermittedGroundsRequest request, CancellationToken ct)
    {
    using var sql = _infr.CreateOikSqlConnection();
    await sql.OpenAsync(ct);


    // найти идентификатор компоновки
    var sqlQuery = "SELECT scheme_id FROM oik_doc_scheme WHERE id = @Id";

    var parameters = new
                     {
                     request.Id
                     };

    // QueryFirstOrDefaultAsync<int> yields 0 when no row matches. So both an unknown document and
    // a scheme_id of 0 lead to the early return.
    var schemeId = await sql.DbConnection.QueryFirstOrDefaultAsync<int>(sqlQuery, parameters);

    if (schemeId == 0)
      {
      // No grounds are added, so Response.PermittedGrounds stays as it was created.
      return;
      }


    // Собственно решение. Получить основания допуска для схемы.
    sqlQuery = @"SELECT tob_scheme, tob_type, tob_object, scale, position, offset_x, offset_y
                        FROM oik_placards_permitted_grounds
                        WHERE tob_scheme = @SchemeId";

    var parameters1 = new
                     {
                     SchemeId = schemeId
                     };

    var grounds = await sql.DbConnection.QueryAsync<SchemePermittedGroundsResponse.Dto>(sqlQuery, parameters1);
    Response.PermittedGrounds.AddRange(grounds);


    // "is > 0" is false for null, zero and negative values, so only a positive flag fetches parent
    // grounds.
    if (request.UsesParentBindings is > 0) // запросить также основания допуска привязанные к родительским схемам
      {
      // A ground matches a binding on parent scheme, type and object together. The binding's own
      // tob_scheme, tob_type and tob_object are selected, so each inherited ground is reported
      // against the bound object of this scheme.
      sqlQuery = @"SELECT scale, position, offset_x, offset_y,
                                       b.tob_scheme, b.tob_type, b.tob_object
                                FROM oik_placards_permitted_grounds AS pg
                                  JOIN oik_sch_bindings AS b ON pg.tob_scheme = b.parent_scheme AND
                                                                pg.tob_type = b.parent_type AND
                                                                pg.tob_object = b.parent_object
                                WHERE b.tob_scheme = @SchemeId";

      var parameters2 = new
                       {
                       SchemeId = schemeId
                       };

      var parentGrounds = await sql.DbConnection.QueryAsync<SchemePermittedGroundsResponse.Dto>(sqlQuery, parameters2);
      // Parent grounds are added after all direct grounds.
      Response.PermittedGrounds.AddRange(parentGrounds);
      }
    }

  /// <inheritdoc />
  public class RequestValidator : Validator<SchemePermittedGroundsRequest>
    {
    /// <inheritdoc />
    public RequestValidator()
      {
      RuleFor(q => q.Id)
        .NotNull()
        .NotEmpty();
      }
    }
  }
