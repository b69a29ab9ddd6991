/*
 * Code-behind for EditIngredientSiteOriginView; the constructor does nothing but load its XAML
 * markup.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Ingredients;

/// <summary>
/// Interaction logic for EditIngredientSiteOriginView.xaml
/// </summary>
public partial class EditIngredientSiteOriginView : NorrorelUserControl
{
    public EditIngredientSiteOriginView()
    {
        // Without this call no markup content is created.
        InitializeComponent();
    }
}
