using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Customers;

/// <summary>
/// Interaction logic for CustomerCreateDialogView.xaml
/// </summary>
public partial class CustomerCreateDialogView : NorrorelUserControl
{
    public CustomerCreateDialogView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
