/*
 * Code-behind for RecipePackagingSetsView, a NorrorelUserControl with no members beyond its
 * constructor.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Formulas;

/// <summary>
/// Interaction logic for RecipePackagingSetsView.xaml
/// </summary>
public partial class RecipePackagingSetsView : NorrorelUserControl
{
    public RecipePackagingSetsView()
    {
        // Loads the XAML and builds its element tree.
        InitializeComponent();
    }
}
