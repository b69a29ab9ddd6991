using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Formulas;

/// <summary>
/// Interaction logic for FormulaChartView.xaml
/// </summary>
public partial class FormulaChartView : NorrorelUserControl
{
    public FormulaChartView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
