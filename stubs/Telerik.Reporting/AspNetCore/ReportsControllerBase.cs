// Plain stand-in of the report service: the base controller. "Rendering" a report returns its definition.
using Microsoft.AspNetCore.Mvc;

namespace Telerik.Reporting.Services.AspNetCore;

/// <summary>A format the service renders into.</summary>
public sealed record ReportFormat(string Name, string LocalizedName, string ContentType, string Extension);

/// <summary>Body of <c>POST documents</c>: the report id and the format name.</summary>
public sealed class ReportDocumentRequest
{
    public string? Report { get; set; }

    public string? Format { get; set; }
}

public abstract class ReportsControllerBase : ControllerBase
{
    /// <summary>
    /// The Telerik report service lists its rendering formats, such as PDF, here; this stub offers
    /// only XML.
    /// </summary>
    private static readonly ReportFormat[] Formats =
    [
        new("XML", "Report definition (XML)", "application/xml", "xml"),
    ];

    protected ReportsControllerBase(ReportServiceConfiguration configuration)
    {
        Configuration = configuration;
    }

    protected ReportServiceConfiguration Configuration { get; }

    [HttpGet("formats")]
    public IActionResult GetFormats() => Ok(Formats);

    [HttpPost("documents")]
    public async Task<IActionResult> CreateDocument([FromBody] ReportDocumentRequest request, CancellationToken ct)
    {
        var format = Formats.FirstOrDefault(f => string.Equals(f.Name, request.Format, StringComparison.OrdinalIgnoreCase));
        if (format is null)
        {
            return BadRequest($"Unknown format '{request.Format}'.");
        }

        if (string.IsNullOrWhiteSpace(request.Report))
        {
            return BadRequest("No report given.");
        }

        var source = await Configuration.ReportSourceResolver.ResolveAsync(request.Report, ct);
        if (source is null)
        {
            return NotFound();
        }

        var name = string.IsNullOrWhiteSpace(source.Name) ? "report" : source.Name;
        return File(source.Definition, format.ContentType, $"{name}.{format.Extension}");
    }
}
