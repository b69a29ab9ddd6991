/*
 * A NorrorelUserControl whose code-behind does no work beyond loading the paired XAML on
 * construction.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.ProductMasters;

/// <summary>
/// Interaction logic for ProductMasterExtraIngredientsView.xaml
/// </summary>
public partial class ProductMasterExtraIngredientsView : NorrorelUserControl
{
    public ProductMasterExtraIngredientsView()
    {
        // The generated XAML loader.
        InitializeComponent();
    }
}
