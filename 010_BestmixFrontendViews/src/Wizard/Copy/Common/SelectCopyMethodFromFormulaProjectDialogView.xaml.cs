using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Wizard.Copy.Common;

/// <summary>
/// Interaction logic for SelectCopyMethodFromFormulaProjectDialogView.xaml
/// </summary>
public partial class SelectCopyMethodFromFormulaProjectDialogView : NorrorelUserControl
{
    public SelectCopyMethodFromFormulaProjectDialogView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
