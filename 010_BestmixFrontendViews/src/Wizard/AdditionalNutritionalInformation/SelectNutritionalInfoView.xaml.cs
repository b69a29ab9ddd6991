using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Wizard.AdditionalNutritionalInformation;

/// <summary>
/// Interaction logic for SelectNutritionalInfoView.xaml
/// </summary>
public partial class SelectNutritionalInfoView : NorrorelUserControl
{
    public SelectNutritionalInfoView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
