using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main;

/// <summary>
/// Interaction logic for SupplierUpdateDialogView.xaml
/// </summary>
public partial class SupplierUpdateDialogView : NorrorelUserControl
{
    public SupplierUpdateDialogView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
