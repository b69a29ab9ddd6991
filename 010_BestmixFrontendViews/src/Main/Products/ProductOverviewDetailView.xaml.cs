using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Products;

/// <summary>
/// Interaction logic for ProductOverviewDetailView.xaml
/// </summary>
public partial class ProductOverviewDetailView : NorrorelUserControl
{
    public ProductOverviewDetailView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
