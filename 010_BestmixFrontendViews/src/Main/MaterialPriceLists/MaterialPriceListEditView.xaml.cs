using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.MaterialPriceLists;

/// <summary>
/// Interaction logic for MaterialPriceListEditView.xaml
/// </summary>
public partial class MaterialPriceListEditView : NorrorelUserControl
{
    public MaterialPriceListEditView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
