using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main;

/// <summary>
/// Interaction logic for SupplierLoadDialogView.xaml
/// </summary>
public partial class SupplierLoadDialogView : NorrorelUserControl
{
    public SupplierLoadDialogView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
