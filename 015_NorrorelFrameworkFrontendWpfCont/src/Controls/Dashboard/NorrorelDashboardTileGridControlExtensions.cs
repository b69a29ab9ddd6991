using System.Windows.Controls;
using System.Windows.Media;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.Dashboard;

/// <summary>
/// Extension methods for NorrorelDashboardTileGridControl to provide a simpler, more fluent configuration API
/// </summary>
public static class NorrorelDashboardTileGridControlExtensions
{
    /// <summary>
    /// Set alternate row background color
    /// </summary>
    public static NorrorelDashboardTileGridControl WithAlternateRowBackground(this NorrorelDashboardTileGridControl control, System.Windows.Media.Brush brush)
    {
        // Each method returns the same control, so calls can be chained, as in
        // grid.WithSorting().WithSelectionColors(bg, fg).
        control.AlternateRowBackground = brush;
        return control;
    }

    /// <summary>
    /// Set alternate row background color from a color
    /// </summary>
    public static NorrorelDashboardTileGridControl WithAlternateRowBackground(this NorrorelDashboardTileGridControl control, System.Windows.Media.Color color)
    {
        control.AlternateRowBackground = new SolidColorBrush(color);
        return control;
    }

    /// <summary>
    /// Enable or disable sorting
    /// </summary>
    public static NorrorelDashboardTileGridControl WithSorting(this NorrorelDashboardTileGridControl control, bool enabled = true)
    {
        control.EnableSorting = enabled;
        return control;
    }

    /// <summary>
    /// Set sort indicators
    /// </summary>
    public static NorrorelDashboardTileGridControl WithSortIndicators(this NorrorelDashboardTileGridControl control, string ascending, string descending)
    {
        control.SortAscendingIndicator = ascending;
        control.SortDescendingIndicator = descending;
        return control;
    }

    /// <summary>
    /// Set selection colors
    /// </summary>
    public static NorrorelDashboardTileGridControl WithSelectedItemBackground(this NorrorelDashboardTileGridControl control, System.Windows.Media.Brush brush)
    {
        control.SelectedItemBackground = brush;
        return control;
    }

    /// <summary>
    /// Set selection foreground color
    /// </summary>
    public static NorrorelDashboardTileGridControl WithSelectedItemForeground(this NorrorelDashboardTileGridControl control, System.Windows.Media.Brush brush)
    {
        control.SelectedItemForeground = brush;
        return control;
    }

    /// <summary>
    /// Set selection colors from colors
    /// </summary>
    public static NorrorelDashboardTileGridControl WithSelectedItemBackground(this NorrorelDashboardTileGridControl control, System.Windows.Media.Color color)
    {
        control.SelectedItemBackground = new SolidColorBrush(color);
        return control;
    }

    /// <summary>
    /// Set selection foreground from a color
    /// </summary>
    public static NorrorelDashboardTileGridControl WithSelectedItemForeground(this NorrorelDashboardTileGridControl control, System.Windows.Media.Color color)
    {
        control.SelectedItemForeground = new SolidColorBrush(color);
        return control;
    }

    /// <summary>
    /// Configure both selection colors at once
    /// </summary>
    public static NorrorelDashboardTileGridControl WithSelectionColors(this NorrorelDashboardTileGridControl control, 
        System.Windows.Media.Brush background, System.Windows.Media.Brush foreground)
    {
        control.SelectedItemBackground = background;
        control.SelectedItemForeground = foreground;
        return control;
    }
}
