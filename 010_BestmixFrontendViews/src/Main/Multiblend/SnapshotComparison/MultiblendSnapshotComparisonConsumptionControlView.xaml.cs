/*
 * Wraps XAML-declared content in a NorrorelUserControl; nothing in the code-behind reads or
 * changes data.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Multiblend.SnapshotComparison;

/// <summary>
/// Interaction logic for MultiblendSnapshotComparisonConsumptionControlView.xaml
/// </summary>
public partial class MultiblendSnapshotComparisonConsumptionControlView : NorrorelUserControl
{
    public MultiblendSnapshotComparisonConsumptionControlView()
    {
        // Builds the declared element tree.
        InitializeComponent();
    }
}
