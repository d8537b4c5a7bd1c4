/*
 * Loads the current user's saved column layouts for the alerts grid and the events archive grid.
 * The query runs once per grid id. Each stored XML string is deserialized into
 * XmlGridSettingsRoot, and its columns are converted to Dtos in the matching response list, which
 * stays empty when nothing is saved.
 */
using FastEndpoints;
using Belbeno.Oik.Web.Interfaces;
using Belbeno.Oik.Web.Shared.EndpointModels.Settings;
using System.Xml.Serialization;
using Dapper;

namespace Belbeno.Oik.Web.Endpoints.Settings;

public class GridSettingsEndpoint : OikEndpointWithoutRequest<GridSettingsResponse> {
  private readonly IUserInfrastructure _infr;
  private readonly IUserInfo _user;
  /// <summary>
  /// The ids of the two saved layouts in oik_uisettings; each is paired with the user id.
  /// </summary>
  private const string AlertsGridId = "AlertsGridSettings";
  private const string EventsArchiveGridId = "ArchEventsGridSettings";

  public GridSettingsEndpoint(IUserInfrastructure infr, IUserInfo user) {
    _infr = infr;
    _user = user;
  }

  public override void Configure() {
    Configure(new GridSettingsData());
  }

  public override async Task HandleAsync(CancellationToken ct) {
    using var sql = _infr.CreateOikSqlConnection();
    await sql.OpenAsync(ct);
    const string commandText = """
                         SELECT xml1
                         FROM oik_uisettings
                         WHERE id = @GridId AND ownerid = @UserId
                         """; 

    // Only the first matching row is read; no row gives null and skips parsing.
    var alertsXmlString = await sql.DbConnection.QueryFirstOrDefaultAsync<string?>(commandText, new { UserId = _user.Id, GridId = AlertsGridId});
    if (!string.IsNullOrEmpty(alertsXmlString)) {
      using StringReader stringReader = new(alertsXmlString);
      var serializer = new XmlSerializer(typeof(XmlGridSettingsRoot));
      // Malformed XML or an unexpected root element makes Deserialize throw, which ends the
      // request before the events grid is read.
      if (serializer.Deserialize(stringReader) is XmlGridSettingsRoot content) {
        Response.Alerts.AddRange(content.Columns.Select(xml => xml.ToResponseDto()));
      }
    }

    var eventsXmlString = await sql.DbConnection.QueryFirstOrDefaultAsync<string?>(commandText, new { UserId = _user.Id, GridId = EventsArchiveGridId});
    if (!string.IsNullOrEmpty(eventsXmlString)) {
      using StringReader stringReader = new(eventsXmlString);
      var serializer = new XmlSerializer(typeof(XmlGridSettingsRoot));
      if (serializer.Deserialize(stringReader) is XmlGridSettingsRoot content) {
        Response.EventsArchive.AddRange(content.Columns.Select(xml => xml.ToResponseDto()));
      }
    }
  }

  /// <summary>
  /// Matches a root element whose columns element lists column elements with three attributes.
  /// </summary>
  [XmlRoot("root")]
  public class XmlGridSettingsRoot {
    [XmlArray("columns")]
    [XmlArrayItem("column")]
    public List<XmlGridSettingsColumn> Columns { get; set; } = [];
  }
  
  public class XmlGridSettingsColumn {
    [XmlAttribute("UniqueName")]
    public string UniqueName { get; init; } = string.Empty;
    
    [XmlAttribute("DisplayIndex")]
    public int DisplayIndex { get; init; }
    
    [XmlAttribute("IsVisible")]
    public string IsVisible { get; init; } = string.Empty;

    /// <summary>
    /// IsVisible is kept as text in the XML. Only "True", "true" or "1" count as visible, so
    /// "False", "TRUE" or an absent attribute all give false.
    /// </summary>
    public GridSettingsResponse.Dto ToResponseDto() {
      return new GridSettingsResponse.Dto { 
        UniqueName = UniqueName,
        DisplayIndex = DisplayIndex, 
        IsVisible = IsVisible is "True" or "true" or "1"
      };
    }
  }
}
