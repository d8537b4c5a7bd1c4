/*
 * Builds one event filter from the request and loads both the event archive and the user-action
 * archive with it. The filter holds the time range, the type and importance masks, the parsed
 * status and analog addresses, class ids, categories, note options and an equipment map. The two
 * result lists are mapped to one DTO type, merged and sorted by time, then cut to EventsLimit
 * items. Address or tag-id parse failures end the request through ThrowError, and a failed archive
 * load answers 500.
 */
using FastEndpoints;
using FluentValidation;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Utils;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Resources;
using Belbeno.Oik.Web.Shared.EndpointModels.Events;
using Belbeno.Oik.Web.Shared.EndpointModels;
using Belbeno.Oik.Web.Util;
using Mapster;
using System.Text.RegularExpressions;

namespace Belbeno.Oik.Web.Endpoints.Events
{
    public class EventsArchiveEndpoint : OikEndpoint<EventsArchiveRequest, EventsArchiveResponse>
    {
        /// <summary>
        /// Маскимальное кол-во полученных событий и ДС
        /// </summary>
        private const int EventsLimit = 1000;

        private readonly IUserInfrastructure _infr;

        public EventsArchiveEndpoint(IUserInfrastructure infr)
        {
            _infr = infr;
        }

        public override void Configure()
        {
            Configure(new EventsArchiveData());
        }

        public override async Task HandleAsync(EventsArchiveRequest request, CancellationToken ct)
        {
            TmEventFilter filter = new(request.StartTime, request.EndTime,
                                            (TmEventTypes)request.Types,
                                            (TmEventImportances)request.Importances);

            // парсинг перечня кодов ТС
            if (!TmTagsUtil.TryParseTmStatusList(request.Statuses, out var statuses, out var invalidAddr))
            {
                // ThrowError stops the handler, so statuses and analogs are used below only when
                // parsing succeeded.
                ThrowError(r => r.Statuses, string.Format(L.ValidationError_InvalidTmAddr, invalidAddr));
            }

            // парсинг перечня кодов ТИ
            if (!TmTagsUtil.TryParseTmAnalogList(request.Analogs, out var analogs, out invalidAddr))
            {
                ThrowError(r => r.Analogs, string.Format(L.ValidationError_InvalidTmAddr, invalidAddr));
            }

            // добавление кодов ТС и ТИ в фильтр
            filter.TmAddrList.AddRange(statuses.Select(s => s.TmAddr));
            filter.TmAddrList.AddRange(analogs.Select(a => a.TmAddr));

            // добавление идентификаторов классов ТС
            if (!request.StatusClassIds.IsNullOrEmpty())
            {
                // Every item is a number here: the validator rejects the list otherwise.
                filter.TmStatusClassIdList = request.StatusClassIds
                                                        .Split(',')
                                                        .Select(int.Parse)
                                                        .ToList();
            }

            // добавление категорий ТУ
            if (!request.UserActionsCategories.IsNullOrEmpty())
            {
                foreach (var catStr in request.UserActionsCategories.Split(','))
                {
                    // Entries that are not a TmUserActionCategory name or number are skipped
                    // without an error. Enum.TryParse also accepts numeric strings such as "2".
                    if (Enum.TryParse(catStr, out TmUserActionCategory cat))
                    {
                        filter.Categories.Add(cat);
                    }
                }
            }

            filter.Source = (TmEventSource)request.Source;
            filter.ExcludeFromReserve = request.ExcludeFromReserve;
            filter.HasNoteComment = request.HasNoteComment;
            filter.HasNoteTime = request.HasNoteTime;

            if (!string.IsNullOrEmpty(request.NoteTagIds))
            {
                if (!GuidUtil.TryParseGuidList(request.NoteTagIds, out var ids, out var invalidId))
                    ThrowError(r => r.NoteTagIds, string.Format(L.ValidationError_InvalidTagId, invalidId));
                // ids is not null here, because a failed parse has already thrown; the ! only
                // tells nullable analysis so.
                filter.NoteTagIds.AddRange(ids!);
            }

            // добавление фильтра по оборудованию
            filter.ChannelAndRtuCollection = PrepareEquipmentFilter(request.Equipment);

            // запрос из БД архива событий
            var events = await _infr.OikDataApi.GetEventsArchive(filter);

            // запрос на получение архива действий телеуправления
            var ua = await _infr.OikDataApi.GetUserActionsArchive(filter);

            // Both archives are requested before either result is checked, so when both fail, the
            // 500 response carries both messages.
            if (events == null || ua == null)
            {
                if (events == null)
                    AddError(L.EventsError_ArchiveLoadingFailed);
                if (ua == null)
                    AddError(L.EventsError_UserActionArchiveLoadingFailed);
                await Send.ErrorsAsync(500, ct);
                return;
            }

            if (events.Count == 0 && ua.Count == 0)
            {
                Response.Count = 0;
                Response.TotalCount = 0;
                return;
            }

            // одновременный вывод событий и ДС и их сортировка
            List<SharedEventDto> evUaDto = [];
            evUaDto.AddRange(events.Adapt<List<SharedEventDto>>());
            evUaDto.AddRange(ua.Adapt<List<SharedEventDto>>());
            // Items without a Time count as DateTime.MaxValue and sort after all timed items.
            // List.Sort is not stable, so events and actions with equal times have no fixed order.
            evUaDto.Sort((x, y) => DateTime.Compare(x.Time ?? DateTime.MaxValue,
                                                    y.Time ?? DateTime.MaxValue));

            // формирование ответа
            Response.Count = Math.Min(evUaDto.Count, EventsLimit);
            // Example: 700 events and 600 actions give TotalCount 1300 and Count 1000, and only
            // the 1000 earliest items are returned.
            Response.TotalCount = evUaDto.Count;
            Response.Events.AddRange(evUaDto.Take(EventsLimit));  // выбрать EventsLimit первых элементов
        }

        /// <summary>
        /// Turns a comma list into a map from a first number to a set of second numbers, where a
        /// null set stands for a plain entry. Example: "12,33:0,33:5,12:1" traces to 12 → null,
        /// then 33 → {0}, then 33 → {0,5}, and finally 12 → {1}.
        /// </summary>
        private static Dictionary<int, HashSet<int>?> PrepareEquipmentFilter(string equipmentStr)
        {
            var equipArr = equipmentStr.Split(",", StringSplitOptions.RemoveEmptyEntries);
            Dictionary<int, HashSet<int>?> equipmentDict = [];

            foreach (var equip in equipArr)
            {
                // A plain number above 254 falls through to the regex, which cannot match without
                // a colon, so that entry is dropped.
                if (int.TryParse(equip, out int id) && id <= 254)
                {
                    // строка содержит только идентификатор КП
                    equipmentDict.TryAdd(id, null);
                    continue;
                }

                // разделитель - двоеточие, например: 33:0
                Match match = Regex.Match(equip, @"^(\d{1,3}):(\d{1,3})$");
                // The whole entry must match, so "x12:3y" or "1012:3" is not read as 12:3; entries
                // that do not match are dropped.
                if (match.Success && int.TryParse(match.Groups[1].Value, out id))
                {
                    // The regex allows digits only, so the first part ends up in 0..254 and the
                    // second in 0..255.
                    if (id <= 254 && int.TryParse(match.Groups[2].Value, out int chNum)
                            && chNum <= 255)
                    {
                        // добавление номера КС
                        if (equipmentDict.TryGetValue(id, out var chSet))
                        {
                            // A null set left by a plain entry is replaced by a set with only this
                            // number, so "12,12:1" gives 12 → {1}. The reverse order "12:1,12"
                            // also keeps {1}, because TryAdd does not overwrite.
                            if (chSet is null)
                                equipmentDict[id] = new HashSet<int> { chNum };
                            else
                                chSet.Add(chNum);
                        }
                        else
                        {
                            equipmentDict.TryAdd(id, [chNum]);
                        }
                    }
                }
            }

            return equipmentDict;
        }

        public class RequestValidator : Validator<EventsArchiveRequest>
        {
            public RequestValidator()
            {
                RuleFor(q => q.StartTime)
                    .NotNull();
                // GreaterThan rejects a range whose start and end are equal.
                RuleFor(q => q.EndTime)
                    .NotNull()
                    .GreaterThan(q => q.StartTime);
                // An empty item, as in "1,,2" or a trailing comma, fails int.TryParse, so such a
                // list is rejected.
                RuleFor(q => q.StatusClassIds)
                    .Must(ids => ids.IsNullOrEmpty() || ids.Split(',').All(id => int.TryParse(id, out _)));
            }
        }
    }
}
