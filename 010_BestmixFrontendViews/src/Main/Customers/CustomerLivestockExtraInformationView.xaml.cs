using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Customers;

/// <summary>
/// Interaction logic for CustomerLivestockExtraInformationView.xaml
/// </summary>
public partial class CustomerLivestockExtraInformationView : NorrorelUserControl
{
    public CustomerLivestockExtraInformationView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
