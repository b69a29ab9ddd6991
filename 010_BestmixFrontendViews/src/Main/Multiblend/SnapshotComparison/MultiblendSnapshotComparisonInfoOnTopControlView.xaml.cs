/*
 * Minimal partial control class; the matching XAML supplies layout, and this side merely triggers
 * its construction.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Multiblend.SnapshotComparison;

/// <summary>
/// Interaction logic for MultiblendSnapshotComparisonInfoOnTopControlView.xaml
/// </summary>
public partial class MultiblendSnapshotComparisonInfoOnTopControlView : NorrorelUserControl
{
    public MultiblendSnapshotComparisonInfoOnTopControlView()
    {
        // Connects named elements to fields here.
        InitializeComponent();
    }
}
