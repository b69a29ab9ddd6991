using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main;

/// <summary>
/// Interaction logic for SupplierCreateDialogView.xaml
/// </summary>
public partial class SupplierCreateDialogView : NorrorelUserControl
{
    public SupplierCreateDialogView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
