using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.ProductMasters;

/// <summary>
/// Interaction logic for ProductMasterProductsView.xaml
/// </summary>
public partial class ProductMasterProductsView : NorrorelUserControl
{
    public ProductMasterProductsView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
