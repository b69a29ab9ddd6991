/*
 * Hosts markup-defined content as a NorrorelUserControl; the code-behind adds nothing but loading
 * that markup.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Ingredients;

/// <summary>
/// Interaction logic for IngredientProductSourcesView.xaml
/// </summary>
public partial class IngredientProductSourcesView : NorrorelUserControl
{
    public IngredientProductSourcesView()
    {
        // Loads the paired XAML markup.
        InitializeComponent();
    }
}
