/*
 * Parses the requested analog address, loads that analog's tag properties, class data and value
 * through the data API, then asks the telecontrol service whether its script is met. The verdict
 * and the condition list, mapped with Mapster, form the response. The validator rejects a null or
 * empty address before the handler runs, while an address that fails to parse ends the request
 * with a field error on Analog.
 */
using FastEndpoints;
using FluentValidation;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Services;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Resources;
using Belbeno.Oik.Web.Shared;
using Belbeno.Oik.Web.Shared.EndpointModels.Tm;
using Mapster;

namespace Belbeno.Oik.Web.Endpoints.Tm;

/// <summary>Моментально регулирует скрипт</summary>
public class TmRegulateScriptEndpoint : OikEndpoint<TmRegulateScriptRequest, TmRegulateScriptResponse>
{
    private readonly IUserInfrastructure _infr;

    public TmRegulateScriptEndpoint(IUserInfrastructure infr) =>
        _infr = infr;

    public override void Configure()
    {
        Configure(new TmRegulateScriptData());
    }

    public override async Task HandleAsync(TmRegulateScriptRequest request, CancellationToken ct)
    {
        // The service is built for each request from the injected infrastructure and its data API.
        var telecontrolService = new TmTelecontrolService(_infr, _infr.OikDataApi);

        if (!TmAddr.TryParse(request.Analog, out var addr, TmType.Analog))
        {
            // ThrowError stops the handler here, so addr is used below only after a successful
            // parse.
            ThrowError(r => r.Analog, L.ValidationError_InvalidTmAddrNoDetails);
        }

        var tmAnalog = new TmAnalog(addr);
        // Both loads run in sequence on the same tmAnalog with PreferApi.Db before CheckScript
        // reads it.
        await _infr.OikDataApi.UpdateTagPropertiesAndClassData(tmAnalog, PreferApi.Db);
        await _infr.OikDataApi.UpdateAnalog(tmAnalog, PreferApi.Db);

        var (isScriptMet, conditions) = await telecontrolService.CheckScript(tmAnalog);
        Response.IsScriptMet = isScriptMet;
        Response.Conditions.AddRange(conditions.Adapt<List<TmRegulateScriptResponse.Dto>>());
    }

    public class RequestValidator : Validator<TmRegulateScriptRequest>
    {
        public RequestValidator()
        {
            RuleFor(q => q.Analog).NotNull().NotEmpty();
        }
    }
}
