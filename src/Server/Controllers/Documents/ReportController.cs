using Microsoft.AspNetCore.Mvc;
using NSwag.Annotations;
using Telerik.Reporting.Cache.File;
using Telerik.Reporting.Services;
using Telerik.Reporting.Services.AspNetCore;

namespace Belbeno.Oik.Web.Server.Controllers.Documents
{
    /// <summary>
    /// Represents the Web API controller handling the report requests.
    /// Inherits the base implementation ReportsControllerBase.
    /// </summary>
    [ApiController]
    [Route("api/report")]
    [OpenApiIgnore]
    public class ReportController : ReportsControllerBase
    {
        /// <summary>
        /// Telerik's report service uses file-based storage and this host app id; the report source
        /// resolver comes from dependency injection.
        /// </summary>
        public ReportController(IReportSourceResolver reportSourceResolver)
            : base(
                new ReportServiceConfiguration
            {
                HostAppId = "Belbeno.Oik.Web",
                ReportSourceResolver = reportSourceResolver,
                Storage = new FileStorage()
            })
        {
        }
    }
}
