/*
 * Moves an active placard to new offsets and tells other clients about the move. HandleAsync turns
 * away anonymous users and opens one SQL connection that every later step uses. It asks the
 * database service whether an update is allowed, then reads the placard and its type name through
 * GetPlacardInfo. Only when that row exists are offset_x and offset_y overwritten, and an
 * edited-placard message built from the row read earlier is then published over MQTT.
 */
namespace Belbeno.Oik.Web.Endpoints.Commands;

public class MovePlacardEndpoint : OikEndpointWithoutResponse<MovePlacardRequest>
{
  private readonly IUserInfrastructure _infr;
  private readonly IUserInfo _user;
  private readonly IMqService _mqService;
  private readonly IDbService _dbService;
  private readonly SecurityConfig _securityConfig;

  public MovePlacardEndpoint(IUserInfrastructure infr, IUserInfo user, IMqService mqService,
    IDbService dbService, SecurityConfig securityConfig)
  {
    _infr = infr;
    _user = user;
    _mqService = mqService;
    _dbService = dbService;
    _securityConfig = securityConfig;
  }

  public override void Configure()
  {
    Configure(new MovePlacardData());
  }


  public override async Task HandleAsync(MovePlacardRequest request, CancellationToken ct)
  {
    if (_user.IsAnonymous)
    {
      await Send.ForbiddenAsync(ct);

      return;
    }

    using var sql = _infr.CreateOikSqlConnection();

    await sql.OpenAsync(ct);

    var validationResult = await _dbService.Validate(DbValidationAction.Update, sql);
    // ReadOnly and NoConnection both end the request with 409 and an error message; any other
    // result falls through and the update goes ahead.
    switch (validationResult)
    {
      case DbValidationResult.ReadOnly:
        AddError(L.SqlError_ReadOnly);
        await Send.ErrorsAsync(409, ct);

        return;
      case DbValidationResult.NoConnection:
        AddError(L.SqlError_NoConnection);
        await Send.ErrorsAsync(409, ct);

        return;
    }


    // The read comes before the update so that a missing id gives 404 rather than an update that
    // matches no row, and so the broadcast can carry the placard's type, comment, index and
    // equipment.
    var placardInfo = await GetPlacardInfo(sql, request.Id);
    if (placardInfo == null)
    {
      await Send.NotFoundAsync(ct);

      return;
    }

    const string sqlLine = """
                           UPDATE oik_placards_active
                                   SET offset_x = @OffsetX, offset_y = @OffsetY
                                   WHERE id = @Id
                           """;
    var param = new
    {
      request.Id,
      request.OffsetX,
      request.OffsetY
    };
    await sql.DbConnection.ExecuteAsync(sqlLine, param);

    // A move changes neither index nor comment, so the new values repeat the old ones. The
    // equipment id is rebuilt from the scheme and object numbers, while the equipment name is
    // taken from the request as sent.
    var mqttObj = new MqttPlacardEditedDto
    {
      Id = request.Id,
      CreatedTime = placardInfo.CreatedTime,
      Index = placardInfo.Index,
      NewIndex = placardInfo.Index,
      TypeId = placardInfo.TypeId,
      TypeName = placardInfo.TypeName,
      Comment = placardInfo.Comment,
      NewComment = placardInfo.Comment,
      EquipmentId = GuidUtil.EncodeCimEquipment(placardInfo.TobScheme, placardInfo.TobObject),
      EquipmentName = request.EquipmentName
    };
    await _mqService.Publish(MqttKnownTopic.PlacardEditedBroadcast, mqttObj);
  }


  /// <summary>
  /// Returns null when no active placard has this id, since QueryFirstOrDefaultAsync yields the
  /// default when there are no rows; because of the inner join, a placard whose type row is absent
  /// also gives null.
  /// </summary>
  private static async Task<PlacardInfoDto?> GetPlacardInfo(ICommonOikSqlConnection sql, Guid id)
  {
    const string sqlLine = """
                           SELECT pl.id, type_id, created_time, tob_scheme, tob_object, pl.index, pl.comment,
                                         t.name AS type_name
                                       FROM oik_placards_active AS pl
                                         INNER JOIN oik_placards_types AS t ON t.id = pl.type_id
                                       WHERE pl.id = @Id
                           """;
    var param = new
    {
      Id = id
    };
    var row = await sql.DbConnection.QueryFirstOrDefaultAsync<PlacardInfoDto>(sqlLine, param);

    return row;
  }


  public class RequestValidator : Validator<MovePlacardRequest>
  {
    public RequestValidator()
    {
      RuleFor(q => q.Id)
        .NotNull()
        .NotEmpty();
    }
  }


  private class PlacardInfoDto
  {
    public int TypeId { get; set; }

    public string TypeName { get; set; } = string.Empty;

    public string Comment { get; set; } = string.Empty;

    public DateTime CreatedTime { get; set; }

    /// <summary>
    /// Nullable, so a placard without an index passes null into both Index and NewIndex of the
    /// broadcast.
    /// </summary>
    public int? Index { get; set; }

    public int TobScheme { get; set; }

    public int TobObject { get; set; }
  }
}
