using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.ProductMasters;

/// <summary>
/// Interaction logic for ProductMasterParameterView.xaml
/// </summary>
public partial class ProductMasterParameterView : NorrorelUserControl
{
    public ProductMasterParameterView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
