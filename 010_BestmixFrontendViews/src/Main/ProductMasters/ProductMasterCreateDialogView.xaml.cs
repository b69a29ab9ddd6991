using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.ProductMasters;

/// <summary>
/// Interaction logic for ProductMasterCreateDialogView.xaml
/// </summary>
public partial class ProductMasterCreateDialogView : NorrorelUserControl
{
    public ProductMasterCreateDialogView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
