using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Multiblend;

/// <summary>
/// Interaction logic for RecipeMultiblendTakeSnapshotDialogView.xaml
/// </summary>
public partial class RecipeMultiblendTakeSnapshotDialogView : NorrorelUserControl
{
    public RecipeMultiblendTakeSnapshotDialogView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
