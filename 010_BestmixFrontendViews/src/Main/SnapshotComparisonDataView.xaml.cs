using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main;

/// <summary>
/// Interaction logic for SnapshotComparisonDataView.xaml
/// </summary>
public partial class SnapshotComparisonDataView : NorrorelUserControl
{
    public SnapshotComparisonDataView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
