using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.FormulaProjects;

/// <summary>
/// Interaction logic for FormulaProjectEditView.xaml
/// </summary>
public partial class FormulaProjectEditView : NorrorelUserControl
{
    public FormulaProjectEditView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
