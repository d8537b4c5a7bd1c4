/*
 * Asks the topology service through an MQ RPC call for the terminal statuses of one equipment item
 * and returns them as integers. Any exception from the call, including a timeout, becomes a 504
 * response carrying the exception message.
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

public class ModelTopologyTerminalsStatusEndpoint : OikEndpoint<ModelTopologyTerminalsStatusRequest, ModelTopologyTerminalsStatusResponse>
{

    private readonly IMqService _mqService;

    public ModelTopologyTerminalsStatusEndpoint(IMqService mqService)
    {
        _mqService = mqService;
    }

    public override void Configure()
    {
        Configure(new ModelTopologyTerminalsStatusData());
    }

    public override async Task HandleAsync(ModelTopologyTerminalsStatusRequest request, CancellationToken ct)
    {
        // The request Id is passed to the service unchanged as EquipmentId.
        var requestDto = new MqttTopologyEquipmentTerminalsStatusRequestDto
        {
            EquipmentId = request.Id
        };
        try
        {
            var response = await _mqService.InvokeRpc<MqttTopologyEquipmentTerminalsStatusResponseDto>(MqttKnownTopic.TopologyInfo, requestDto);
            // Each status is cast to its integer value, keeping the order the service returned.
            Response.Statuses = response.Statuses.Select(status => (int)status).ToList();
        }
        catch (Exception ex)
        {
            AddError(ex.Message);
            // Errors are sent here instead of rethrown, so the handler returns normally once the
            // 504 has been written.
            await Send.ErrorsAsync(StatusCodes.Status504GatewayTimeout, ct);
        }
    }

    public class RequestValidator : Validator<ModelTopologyTerminalsStatusRequest>
    {
        public RequestValidator()
        {
            RuleFor(q => q.Id)
               .NotNull()
               .NotEmpty();
        }
    }
}
