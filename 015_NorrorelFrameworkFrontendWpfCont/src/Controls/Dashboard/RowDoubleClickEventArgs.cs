using System.Windows;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.Dashboard;

/// <summary>
/// Event arguments for row double-click events
/// </summary>
public class RowDoubleClickEventArgs : RoutedEventArgs
{
    /// <summary>
    /// Gets the item (data context) that was double-clicked
    /// </summary>
    public object? Item { get; }

    /// <summary>
    /// Gets the index of the row that was double-clicked
    /// </summary>
    public int RowIndex { get; }

    /// <summary>
    /// Initializes a new instance of the RowDoubleClickEventArgs class
    /// </summary>
    /// <param name="routedEvent">The routed event this args belongs to</param>
    /// <param name="source">The element that raised the event</param>
    /// <param name="item">The item that was double-clicked</param>
    /// <param name="rowIndex">The index of the row that was double-clicked</param>
    public RowDoubleClickEventArgs(RoutedEvent routedEvent, object source, object? item, int rowIndex)
        : base(routedEvent, source)
    {
        Item = item;
        RowIndex = rowIndex;
    }
}
