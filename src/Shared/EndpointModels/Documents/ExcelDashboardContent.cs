/*
 * Describes GET api/documents/excel-dashboard-content. It returns a dashboard's bytes by Guid,
 * using the xlsx spreadsheet content type.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Documents;

public class ExcelDashboardContentRequest : EndpointRequest
{
    public Guid Id { get; set; }
}

public class ExcelDashboardContentData : EndpointWithBytesResponseData<ExcelDashboardContentRequest>
{
    public ExcelDashboardContentData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/documents/excel-dashboard-content";
        ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
    }
}
