using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Multiblend.SnapshotComparison;

/// <summary>
/// Interaction logic for RecipeMultiblendSnapshotComparisonDialogView.xaml
/// </summary>
public partial class RecipeMultiblendSnapshotComparisonDialogView : NorrorelUserControl
{
    public RecipeMultiblendSnapshotComparisonDialogView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
