using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Management.Nutrients;

/// <summary>
/// Interaction logic for ChangeNutrientTypeView.xaml
/// </summary>
public partial class ChangeNutrientTypeView : NorrorelUserControl
{
    public ChangeNutrientTypeView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
