/*
 * Returns equipment names for a list of ids, one entry per id in the order given, after parsing
 * the ids into Guids; a parse failure ends the request as a validation error on Ids.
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

public class ModelInfoEndpoint : OikEndpoint<ModelInfoRequest, ModelInfoResponse>
{
    private readonly IUserInfrastructure _infr;

    public ModelInfoEndpoint(IUserInfrastructure infr)
    {
        _infr = infr;
    }

    public override void Configure()
    {
        Configure(new ModelInfoData());
    }

    public override async Task HandleAsync(ModelInfoRequest request, CancellationToken ct)
    {
        using ICommonOikSqlConnection sql = _infr.CreateOikSqlConnection();
        await sql.OpenAsync(ct);

        // ThrowError ends the handler before any query runs, and the using declaration still
        // disposes the connection.
        if (!GuidUtil.TryParseGuidList(request.Ids, out List<Guid> guids, out var errorString))
            ThrowError(r => r.Ids, string.Format(L.ValidationError_InvalidTmAddr, errorString));

        // Unnesting the id array WITH ORDINALITY and right-joining keeps every requested position,
        // so an unknown id still yields an entry with a null name and a repeated id yields
        // repeated entries.
        var queryString = @"SELECT name
                        FROM oik_cim_equipment
                          RIGHT JOIN UNNEST(@IdsArray) WITH ORDINALITY t (id,i)
                            ON oik_cim_equipment.id = t.id
                        ORDER BY t.i";
        var queryParams = new
        {
            IdsArray = guids.ToArray()
        };

        var equipmentInfoDtos =
            await sql.DbConnection.QueryAsync<ModelInfoResponse.Dto>(queryString, queryParams);

        Response.Info.AddRange(equipmentInfoDtos);
    }

    public class RequestValidator : Validator<ModelInfoRequest>
    {
        public RequestValidator()
        {
            // Only rejects a null or empty list; the format of each Guid is checked in
            // HandleAsync.
            RuleFor(q => q.Ids)
               .NotNull()
               .NotEmpty();
        }
    }
}
