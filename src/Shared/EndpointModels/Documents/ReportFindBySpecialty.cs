/*
 * Describes GET api/documents/report-find-by-specialty. It returns the reports for an integer
 * specialty, each with a Guid, a name and optional user and group ids. The AllowReports permission
 * is required.
 */
using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.Shared.EndpointModels.Documents;

public class ReportFindBySpecialtyRequest : EndpointRequest
{
    /// <summary>
    /// Not nullable, so an omitted specialty binds as 0.
    /// </summary>
    public int Specialty { get; set; }
}

public class ReportFindBySpecialtyResponse : EndpointResponse
{
    public List<Dto> Reports { get; set; } = [];

    public class Dto
    {
        public Guid Id { get; set; }

        public string Name { get; set; } = string.Empty;

        public int? UserId { get; set; }

        public int? GroupId { get; set; }
    }
}

public class ReportFindBySpecialtyData : EndpointData<ReportFindBySpecialtyRequest, ReportFindBySpecialtyResponse>
{
    public ReportFindBySpecialtyData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/documents/report-find-by-specialty";
        RequiredPermission = (ulong)UserPermissions.AllowReports;
    }
}
