using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.FormulaProjects;

/// <summary>
/// Interaction logic for FormulaProjectParameterView.xaml
/// </summary>
public partial class FormulaProjectParameterView : NorrorelUserControl
{
    public FormulaProjectParameterView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
