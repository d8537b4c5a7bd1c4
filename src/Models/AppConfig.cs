/*
 * Bindable settings for the main menu, the home page address and the top panels.
 */
using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.Models;

public class AppConfig
{
    public MainMenuConfig MainMenu { get; set; }

    public string HomePageUri { get; set; }

    public List<PanelConfig> TopPanels { get; set; }
}
