using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main;

/// <summary>
/// Interaction logic for NutrientExpressionsHelpView.xaml
/// </summary>
public partial class NutrientExpressionsHelpView : NorrorelUserControl
{
    public NutrientExpressionsHelpView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
