/*
 * Describes GET api/documents/report-info, which returns a report's name and integer specialty by
 * Guid. The AllowReports permission is required.
 */
using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.Shared.EndpointModels.Documents;

public class ReportInfoRequest : EndpointRequest
{
    public Guid Id { get; set; }
}

public class ReportInfoResponse : EndpointResponse
{
    public string Name { get; set; } = string.Empty;

    public int Specialty { get; set; }
}

public class ReportInfoData : EndpointData<ReportInfoRequest, ReportInfoResponse>
{
    public ReportInfoData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/documents/report-info";
        RequiredPermission = (ulong)UserPermissions.AllowReports;
    }
}
