using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.FormulaProjects;

/// <summary>
/// Interaction logic for RationProjectParameterView.xaml
/// </summary>
public partial class RationProjectParameterView : NorrorelUserControl
{
    public RationProjectParameterView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
