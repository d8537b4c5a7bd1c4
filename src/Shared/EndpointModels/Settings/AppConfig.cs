/*
 * Describes the GET endpoint api/settings/app-config, which takes no request and returns the main
 * menu, a home page URI and a list of top panels built from the AppConfigModels types.
 */
using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.Shared.EndpointModels.Settings;

public class AppConfigResponse : EndpointResponse
{
    public MainMenuConfig MainMenu { get; set; } = new();

    public string HomePageUri { get; set; } = string.Empty;

    public List<PanelDto> TopPanels { get; set; } = [];

    /// <summary>
    /// Each panel splits its widgets into left, center and right lists, all empty by default, and
    /// can be flagged as hidden on mobile.
    /// </summary>
    public class PanelDto
    {
        public bool IsHiddenOnMobile { get; set; }

        public List<WidgetConfig> LeftWidgets { get; set; } = [];

        public List<WidgetConfig> CenterWidgets { get; set; } = [];

        public List<WidgetConfig> RightWidgets { get; set; } = [];
    }
}

public class AppConfigData : EndpointWithoutRequestData<AppConfigResponse>
{
    public AppConfigData()
    {
        HttpMethod = HttpMethod.Get;
        Route = "api/settings/app-config";
    }
}
