/*
 * Looks up equipment details for a list of ids in request order. The ids are parsed into Guids and
 * sent as one array parameter. Each row gives the equipment name, its scheme binding and, where
 * bound, the current status point's address and name. A parse failure ends the request as a
 * validation error on Ids.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dapper;
using FastEndpoints;
using FluentValidation;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Shared.EndpointModels.Model;
using Belbeno.Oik.Web.Util;
using L = Belbeno.Oik.Web.Resources.L;

namespace Belbeno.Oik.Web.Endpoints.Model;

public class ModelEquipmentInfoEndpoint : OikEndpoint<ModelEquipmentInfoRequest, ModelEquipmentInfoResponse>
{
    private readonly IUserInfrastructure _infr;

    public ModelEquipmentInfoEndpoint(IUserInfrastructure infr)
    {
        _infr = infr;
    }

    public override void Configure()
    {
        Configure(new ModelEquipmentInfoData());
    }

    public override async Task HandleAsync(ModelEquipmentInfoRequest request, CancellationToken ct)
    {
        using ICommonOikSqlConnection sql = _infr.CreateOikSqlConnection();
        await sql.OpenAsync(ct);

        // ThrowError stops the handler here, so the query never sees a partly parsed list; the
        // opened connection is still disposed by the using declaration.
        if (!GuidUtil.TryParseGuidList(request.Ids, out List<Guid> guids, out var errorString))
            ThrowError(r => r.Ids, string.Format(L.ValidationError_InvalidTmAddr, errorString));

        // RIGHT JOIN against the unnested array keeps one row per requested id, duplicates
        // included, ordered by position. For example, ids [A, B] with B unknown return two rows,
        // the second all null. The LEFT JOINs leave the status fields null when no TmStatus0
        // binding exists.
        var queryString = @"SELECT eq.name AS name,
                               eq.scheme_id AS tob_scheme,
                               eq.scheme_item_type AS tob_type,
                               eq.scheme_item_id AS tob_object,
                               ts.tma_str AS tm_status_addr,
                               ts.name AS tm_status_name
                        FROM oik_cim_equipment AS eq
                          RIGHT JOIN UNNEST(@IdsArray) WITH ORDINALITY t (id,i)
                            ON eq.id = t.id
                          LEFT JOIN oik_sch_bindings b
                            ON b.binding_type = @MainTmStatusBinding AND b.tob_scheme = eq.scheme_id AND b.tob_object = eq.scheme_item_id
                          LEFT JOIN oik_cur_ts ts
                            ON ts.tma = b.tma
                        ORDER BY t.i";
        // Passing the ids as a single array keeps the query text the same whatever the list
        // length.
        var queryParams = new
        {
            IdsArray = guids.ToArray(),
            MainTmStatusBinding = TobBindingType.TmStatus0
        };

        var equipmentInfoDtos =
            await sql.DbConnection.QueryAsync<ModelEquipmentInfoResponse.Dto>(queryString, queryParams);

        Response.Info.AddRange(equipmentInfoDtos);
    }

    public class RequestValidator : Validator<ModelEquipmentInfoRequest>
    {
        public RequestValidator()
        {
            RuleFor(q => q.Ids)
              .NotNull()
              .NotEmpty();
        }
    }
}
