/*
 * Defines the menu and widget entries that the app-config answer nests: menu items are Title and
 * Uri pairs, and widgets add a Type string to those two.
 */
namespace Belbeno.Oik.Web.Shared.Models;

public class MainMenuConfig
{
    public List<MainMenuItemConfig> Items { get; set; } = [];
}

public class MainMenuItemConfig
{
    public string Title { get; set; } = string.Empty;

    public string Uri { get; set; } = string.Empty;
}

public class WidgetConfig
{
    public string Type { get; set; } = string.Empty;

    public string Title { get; set; } = string.Empty;

    public string Uri { get; set; } = string.Empty;
}
