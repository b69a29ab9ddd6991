using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Wizard.BatchProcessingPerf.FormulaNutrientConstraints;

/// <summary>
/// Interaction logic for RationChangeNutrientConstraintsDataView.xaml
/// </summary>
public partial class RationChangeNutrientConstraintsDataView : NorrorelUserControl
{
    public RationChangeNutrientConstraintsDataView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
