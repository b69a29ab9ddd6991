using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Formulas;

/// <summary>
/// Interaction logic for FormulaTakeSnapshotDialogView.xaml
/// </summary>
public partial class FormulaTakeSnapshotDialogView : NorrorelUserControl
{
    public FormulaTakeSnapshotDialogView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
