using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.ProductMasters;

/// <summary>
/// Interaction logic for ProductMasterIntermediateView.xaml
/// </summary>
public partial class ProductMasterIntermediateView : NorrorelUserControl
{
    public ProductMasterIntermediateView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
