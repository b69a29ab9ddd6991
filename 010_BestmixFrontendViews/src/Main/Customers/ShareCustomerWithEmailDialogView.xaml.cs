using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Customers;

/// <summary>
/// Interaction logic for ShareCustomerWithEmailDialogView.xaml
/// </summary>
public partial class ShareCustomerWithEmailDialogView : NorrorelUserControl
{
    public ShareCustomerWithEmailDialogView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
