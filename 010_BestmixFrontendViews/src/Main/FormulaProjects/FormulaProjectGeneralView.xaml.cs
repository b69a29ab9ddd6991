using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.FormulaProjects;

/// <summary>
/// Interaction logic for FormulaProjectGeneralView.xaml
/// </summary>
public partial class FormulaProjectGeneralView : NorrorelUserControl
{
    public FormulaProjectGeneralView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
