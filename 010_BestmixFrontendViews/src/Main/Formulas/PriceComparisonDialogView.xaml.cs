using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Formulas;

/// <summary>
/// Interaction logic for PriceComparisonDialogView.xaml
/// </summary>
public partial class PriceComparisonDialogView : NorrorelUserControl
{
    public PriceComparisonDialogView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
