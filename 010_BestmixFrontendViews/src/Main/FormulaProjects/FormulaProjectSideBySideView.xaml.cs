using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.FormulaProjects;

/// <summary>
/// Interaction logic for FormulaProjectSideBySideView.xaml
/// </summary>
public partial class FormulaProjectSideBySideView : NorrorelUserControl
{
    public FormulaProjectSideBySideView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
