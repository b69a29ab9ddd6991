/*
 * A NorrorelUserControl view; the constructor loads the XAML layout, so all visible content comes
 * from the markup.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main;

/// <summary>
/// Interaction logic for SnapshotComparisonDialogView.xaml
/// </summary>
public partial class SnapshotComparisonDialogView : NorrorelUserControl
{
    public SnapshotComparisonDialogView()
    {
        // Loads the markup; without this call the control would render empty.
        InitializeComponent();
    }
}
