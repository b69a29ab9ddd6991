/*
 * Copies the visibility of five report designer panels into a plain settings object and back
 * again. The designer constructor takes a snapshot of them, and ApplySettings writes them onto a
 * designer. A new object created without a designer shows the report explorer, properties and
 * toolbox, and hides the error and group sorting panels.
 */
namespace Norrorel.Framework.Frontend.WpfControls.Controls;

/// <summary>
/// The user settings of a report designer: which of its panels the user shows.
/// </summary>
public class NorrorelReportDesignerSettings
{
    public bool IsErrorPanelVisible { get; set; }
    public bool IsGroupSortingPanelVisible { get; set; }
    public bool IsReportExplorerVisible { get; set; } = true;
    public bool IsPropertiesVisible { get; set; } = true;
    public bool IsToolboxVisible { get; set; } = true;

    public NorrorelReportDesignerSettings()
    {
    }

    public NorrorelReportDesignerSettings(NorrorelReportDesigner designer)
    {
        IsErrorPanelVisible = designer.IsErrorPanelVisible;
        IsGroupSortingPanelVisible = designer.IsGroupSortingPanelVisible;
        IsReportExplorerVisible = designer.IsReportExplorerVisible;
        IsPropertiesVisible = designer.IsPropertiesVisible;
        IsToolboxVisible = designer.IsToolboxVisible;
    }

    /// <summary>
    /// Sets all five flags on the given designer. Settings read from one designer and applied to
    /// another make the second show the same panels.
    /// </summary>
    public void ApplySettings(NorrorelReportDesigner designer)
    {
        designer.IsErrorPanelVisible = IsErrorPanelVisible;
        designer.IsGroupSortingPanelVisible = IsGroupSortingPanelVisible;
        designer.IsReportExplorerVisible = IsReportExplorerVisible;
        designer.IsPropertiesVisible = IsPropertiesVisible;
        designer.IsToolboxVisible = IsToolboxVisible;
    }
}
