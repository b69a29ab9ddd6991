using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Products;

/// <summary>
/// Interaction logic for ProductActivateDialogView.xaml
/// </summary>
public partial class ProductActivateDialogView : NorrorelUserControl
{
    public ProductActivateDialogView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
