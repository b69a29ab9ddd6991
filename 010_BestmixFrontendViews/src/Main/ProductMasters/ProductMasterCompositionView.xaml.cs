using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.ProductMasters;

/// <summary>
/// Interaction logic for ProductMasterCompositionView.xaml
/// </summary>
public partial class ProductMasterCompositionView : NorrorelUserControl
{
    public ProductMasterCompositionView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
