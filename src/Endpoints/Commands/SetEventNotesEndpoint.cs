/*
 * Stores, replaces or clears a user note attached either to a telemetry event log entry (Elix) or
 * to a user action log entry (UserActionId). After rejecting anonymous users, it opens a SQL
 * connection and checks that the database accepts inserts. A request with no comment, time or tag
 * deletes the note. Any other request upserts it, resolving the tag name first. Each successful
 * delete or upsert is followed by an MQTT message on the matching topic so other clients can
 * refresh.
 */
using System.Threading;
using System.Threading.Tasks;
using Dapper;
using FastEndpoints;
using FluentValidation;
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Models;
using Belbeno.Oik.Web.Resources;
using Belbeno.Oik.Web.Shared.EndpointModels.Commands;
using Belbeno.Oik.Web.Shared.Models;
using Mapster;

namespace Belbeno.Oik.Web.Endpoints.Commands;

public class SetEventNotesEndpoint: OikEndpointWithoutResponse<SetEventNotesRequest>
{
    private readonly IUserInfrastructure _infr;
    private readonly IUserInfo _user;
    private readonly IMqService _mqService;
    private readonly IDbService _dbService;
    
    public SetEventNotesEndpoint(IUserInfrastructure infr, IUserInfo user, IMqService mqService, IDbService dbService)
    {
        _infr = infr;
        _user = user;
        _mqService = mqService;
        _dbService = dbService;
    }
    
    public override void Configure()
    {
        Configure(new SetEventNotesData());
    }
    
    public override async Task HandleAsync(SetEventNotesRequest request, CancellationToken ct)
    {
        if (_user.IsAnonymous)
        {
            await Send.ForbiddenAsync(ct);
            return;
        }

        // The connection is created before the try block so the finally clause disposes it on
        // every exit path, including the early 409 returns.
        var sql = _infr.CreateOikSqlConnection();

        try
        {
            await sql.OpenAsync(ct);
            
            // Only ReadOnly and NoConnection stop the request; any other validation result falls
            // through to the write.
            var dbValid = await _dbService.Validate(DbValidationAction.Insert, sql);
            
            if (dbValid == DbValidationResult.ReadOnly)
            {
                AddError(L.SqlError_ReadOnly);
                await Send.ErrorsAsync(409, ct);
                return;
            }
            
            if (dbValid == DbValidationResult.NoConnection)
            {
                AddError(L.SqlError_NoConnection);
                await Send.ErrorsAsync(409, ct);
                return;
            }
            
            // An empty comment counts as absent. For example, Comment "" with Time and TagId null
            // deletes the note rather than saving an empty one.
            if (string.IsNullOrEmpty(request.Comment) && request.Time == null && request.TagId == null)
            {
                // RESET
                if (request.Elix != null)
                {
                    await sql.DbConnection.ExecuteAsync(@"DELETE FROM oik_event_log_notes WHERE elix = @Elix",
                        new
                        {
                            Elix = request.Elix.ToByteArray(),
                        });

                    // The message is sent only after the delete has run. It carries just the
                    // identifiers and EventTime, leaving the note fields unset, which marks the
                    // note as cleared.
                    await _mqService.Publish(MqttKnownTopic.TmEventNotes, new MqttTmEventNotesDto
                    {
                        Elix = request.Elix.Adapt<TmEventElix>(),
                        EventTime = request.EventTime,
                    });
                }
                else if (request.UserActionId != null)
                {
                    await sql.DbConnection.ExecuteAsync(@"DELETE FROM oik_user_actions_log_notes WHERE id = @Id",
                        new
                        {
                            Id = request.UserActionId,
                        });

                    await _mqService.Publish(MqttKnownTopic.UserActionNotes, new MqttUserActionNotesDto
                    {
                        Id = request.UserActionId.Value,
                        EventTime = request.EventTime,
                    });
                }
            }
            else
            {
                string tagName = null;
                // tagName stays null when no TagId is given, or when no tag row has that id,
                // because QueryFirstOrDefault returns default.
                if (request.TagId != null)
                {
                    tagName = await sql.DbConnection.QueryFirstOrDefaultAsync<string>(@"SELECT name FROM oik_event_log_tags WHERE id = @Id",
                        new
                        {
                            Id = request.TagId,
                        });
                }

                if (request.Elix != null)
                {
                    // The upsert overwrites all three note columns on conflict, so any field the
                    // request leaves null clears the stored value rather than keeping the old one.
                    await sql.DbConnection.ExecuteAsync(@"INSERT INTO oik_event_log_notes (elix, note_comment, note_time, note_tag_id)
                                   VALUES (@Elix, @Comment, @Time, @TagId)
                                   ON CONFLICT (elix) DO UPDATE
                                   SET note_comment = EXCLUDED.note_comment,
                                       note_time    = EXCLUDED.note_time,
                                       note_tag_id  = EXCLUDED.note_tag_id",
                        new
                        {
                            Elix = request.Elix.ToByteArray(),
                            request.Comment,
                            request.Time,
                            request.TagId,
                        });

                    // The resolved tag name is sent along with the note so subscribers can show it
                    // without querying the tags table.
                    await _mqService.Publish(MqttKnownTopic.TmEventNotes, new MqttTmEventNotesDto
                    {
                        Elix = request.Elix.Adapt<TmEventElix>(),
                        EventTime = request.EventTime,
                        
                        Comment = request.Comment,
                        Time = request.Time,
                        TagId =  request.TagId,
                        TagName =  tagName,
                    });
                }
                else if (request.UserActionId != null)
                {
                    // This is the same overwrite-all upsert as for event notes, keyed on the user
                    // action id instead of elix.
                    await sql.DbConnection.ExecuteAsync(@"INSERT INTO oik_user_actions_log_notes (id, note_comment, note_time, note_tag_id)
                                   VALUES (@Id, @Comment, @Time, @TagId)
                                   ON CONFLICT (id) DO UPDATE
                                   SET note_comment = EXCLUDED.note_comment,
                                       note_time    = EXCLUDED.note_time,
                                       note_tag_id  = EXCLUDED.note_tag_id",
                        new
                        {
                            Id = request.UserActionId,
                            request.Comment,
                            request.Time,
                            request.TagId,
                        });

                    await _mqService.Publish(MqttKnownTopic.UserActionNotes, new MqttUserActionNotesDto
                    {
                        Id = request.UserActionId.Value,
                        EventTime = request.EventTime,
                        
                        Comment = request.Comment,
                        Time = request.Time,
                        TagId =  request.TagId,
                        TagName =  tagName,
                    });
                }
            }
        }
        finally
        {
            sql?.Dispose();
        }
    }
    
    public class RequestValidator : Validator<SetEventNotesRequest>
    {
        public RequestValidator()
        {
            // Rejects a request that names neither target, so the handler never reaches a branch
            // where neither key is set.
            RuleFor(q => q)
                .Must(a => a.Elix != null || a.UserActionId != null)
                .WithMessage(_ => L.ValidationError_RequestElixOrUserActionId);
        }
    }
}
