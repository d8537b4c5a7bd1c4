/*
 * One top panel: a flag for hiding it on mobile and widget lists for its left, center and right
 * areas.
 */
using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.Models;

public class PanelConfig
{
    public bool IsHiddenOnMobile { get; set; }

    public List<WidgetConfig> LeftWidgets { get; set; }

    public List<WidgetConfig> CenterWidgets { get; set; }

    public List<WidgetConfig> RightWidgets { get; set; }
}
