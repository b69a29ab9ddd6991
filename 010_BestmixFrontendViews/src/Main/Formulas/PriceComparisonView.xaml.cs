using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Formulas;

/// <summary>
/// Interaction logic for PriceComparisonView.xaml
/// </summary>
public partial class PriceComparisonView : NorrorelUserControl
{
    public PriceComparisonView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
