/*
 * Requests topology traces of the given type for one equipment item through an MQ RPC on the
 * TopologyTrace topic, and returns each trace as a list of equipment ids. A failed or timed-out
 * call becomes a 504 response with the exception message.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FastEndpoints;
using FluentValidation;
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Shared.EndpointModels.Model;

namespace Belbeno.Oik.Web.Endpoints.Model;

public class ModelTopologyTraceEndpoint : OikEndpoint<ModelTopologyTraceRequest, ModelTopologyTraceResponse>
{

    private readonly IMqService _mqService;

    public ModelTopologyTraceEndpoint(IMqService mqService)
    {
        _mqService = mqService;
    }

    public override void Configure()
    {
        Configure(new ModelTopologyTraceData());
    }

    public override async Task HandleAsync(ModelTopologyTraceRequest request, CancellationToken ct)
    {
        var requestDto = new MqttTopologyTraceRequestDto
        {
            EquipmentId = request.Id,
            Type = request.TraceType
        };
        try
        {
            var response = await _mqService.InvokeRpc<MqttTopologyTraceResponseDto>(MqttKnownTopic.TopologyTrace, requestDto);
            // Only EquipmentIds is copied from each trace, and the order of the traces is kept.
            Response.Traces = response.Traces
                .Select(trace => new ModelTopologyTraceDto
                {
                    EquipmentIds = trace.EquipmentIds
                })
                .ToList();
        }
        catch (Exception ex)
        {
            AddError(ex.Message);
            // Sending the errors here means the handler completes normally instead of propagating
            // the exception.
            await Send.ErrorsAsync(StatusCodes.Status504GatewayTimeout, ct);
        }
    }

    public class RequestValidator : Validator<ModelTopologyTraceRequest>
    {
        public RequestValidator()
        {
            RuleFor(q => q.Id)
               .NotNull()
               .NotEmpty();
            // IsInEnum rejects numeric values with no matching enum member, so only defined trace
            // types reach the service.
            RuleFor(q => q.TraceType)
               .NotNull()
               .IsInEnum();
        }
    }
}
