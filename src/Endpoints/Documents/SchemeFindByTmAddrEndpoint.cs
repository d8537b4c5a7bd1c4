/*
 * Lists the schemes bound to one TM address, keeping only those the current user may read. The
 * request has up to three address strings. The first one that parses, tried in the order status,
 * analog, accum, sets both the address and the binding type. One query over oik_sch_bindings
 * returns the distinct matching documents sorted by name. Each row is then checked with
 * CanReadDocument against the injected security config before it is added to the response.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Dapper;

using FastEndpoints;
using FluentValidation;

using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Models;
using Belbeno.Oik.Web.Resources;
using Belbeno.Oik.Web.Shared.EndpointModels.Documents;


namespace Belbeno.Oik.Web.Endpoints.Documents;

/// <summary>
/// Конечная точка получения списка схем компоновки для указанного адреса ТМ
/// </summary>
public class SchemeFindByTmAddrEndpoint : OikEndpoint<SchemeFindByTmAddrRequest, SchemeFindByTmAddrResponse>
  {
  private readonly IUserInfrastructure _infr;
  private readonly IUserInfo _user;
  private readonly SecurityConfig _securityConfig;
  /// <summary>
  /// "Внедрение" зависимостей через конструктор 
  /// </summary>
  /// <param name="infr">Инфраструктура управления пользователями</param>
  /// <param name="user">Информация о пользователе</param>
  /// <param name="securityConfig">Конфигурация доступа к ресурсам</param>
  public SchemeFindByTmAddrEndpoint(
    IUserInfrastructure infr,
    IUserInfo user,
    SecurityConfig securityConfig)
    {
    _infr = infr;
    _user = user;
    _securityConfig = securityConfig;
    }


  /// <inheritdoc />
  public override void Configure()
    {
    Configure(new SchemeFindByTmAddrData());
    }

  /// <inheritdoc />
  public override async Task HandleAsync(SchemeFindByTmAddrRequest request, CancellationToken ct)
    {
    // -1 marks that none of the three fields parsed. It is compared as an int below.
    var bindingType = (TobBindingType)(-1);

    // addr is the out target of every attempt, so it keeps the first address that parses. If
    // Status and Analog are both valid, only the status search is done.
    if (TmAddr.TryParse(request.Status, out var addr, TmType.Status))
      bindingType = TobBindingType.ByTmStatus;
    else if (TmAddr.TryParse(request.Analog, out addr, TmType.Analog))
      bindingType = TobBindingType.ByTmAnalog;
    else if (TmAddr.TryParse(request.Accum, out addr, TmType.Accum))
      bindingType = TobBindingType.ByTmAccum;

    // ThrowError ends the handler, so no connection is opened for an address that does not parse.
    // The validator only checks that some field is filled, not that it parses.
    if ((int)bindingType == -1)  // бросить исключение если адрес ТМ некорректен
      ThrowError(L.ValidationError_InvalidTmAddrNoDetails);


    using var sql = _infr.CreateOikSqlConnection();
    await sql.OpenAsync(ct);


    // поиск схем по адресу ТМ
    var sqlQuery =
      @"SELECT DISTINCT doc.id, doc.name, doc.user_id, doc.group_id
                        FROM oik_sch_bindings AS b
                          LEFT JOIN oik_doc_scheme AS sch ON scheme_id = tob_scheme
                          LEFT JOIN oik_doc AS doc ON doc.id = sch.id
                        WHERE b.tma = @Tma AND b.binding_type = @BindingType
                        ORDER BY doc.name";


    // BindingType is filtered together with the address, so a status and an analog with the same
    // address are not mixed.
    var parameters = new
                     {
                     Tma = addr.ToTma(),
                     BindingType = bindingType
                     };

    // DISTINCT gives a scheme bound several times at this address only one row. Rows the user may
    // not read are dropped without notice, so the caller gets a shorter list rather than 403.
    var schemes = await sql.DbConnection
      .QueryAsync<SchemeFindByTmAddrResponse.Dto>(sqlQuery, parameters);

    // проверка прав доступа к каждой схеме
    Response.Schemes
      .AddRange(schemes.Where(sch => _user.CanReadDocument(
                                   sch.UserId,
                                   sch.GroupId,
                                   _securityConfig
                                 )
        ));
    }

  /// <inheritdoc />
  public class RequestValidator : Validator<SchemeFindByTmAddrRequest>
    {
    /// <inheritdoc />
    public RequestValidator()
      {
      // The rule applies to the whole request. It fails only when all three fields are null or
      // empty.
      RuleFor(q => q)
        .Must(q => !(string.IsNullOrEmpty(q.Status)
                     && string.IsNullOrEmpty(q.Analog)
                     && string.IsNullOrEmpty(q.Accum)))
        .WithMessage(L.ValidationError_RequiresAtLeastOneTmTag);

      }
    }
  }
