/*
 * Describes the GET endpoint api/settings/grid-settings, which takes no request and returns
 * separate entry lists for two grids, Alerts and EventsArchive.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Settings;

public class GridSettingsResponse : EndpointResponse
{
    public List<Dto> Alerts { get; set; } = [];

    public List<Dto> EventsArchive { get; set; } = [];

    /// <summary>
    /// One entry per UniqueName, giving its DisplayIndex and an IsVisible flag.
    /// </summary>
    public class Dto
    {
        public string UniqueName { get; set; } = string.Empty;

        public int DisplayIndex { get; set; }

        public bool IsVisible { get; set; }
    }
}

public class GridSettingsData : EndpointWithoutRequestData<GridSettingsResponse>
{
    public GridSettingsData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/settings/grid-settings";
    }
}
