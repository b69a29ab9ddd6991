/*
 * Code-behind for IngredientAuditTrailView; all visuals come from XAML loaded in the constructor.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Ingredients;

/// <summary>
/// Interaction logic for IngredientAuditTrailView.xaml
/// </summary>
public partial class IngredientAuditTrailView : NorrorelUserControl
{
    public IngredientAuditTrailView()
    {
        // Generated method that builds the markup's visual tree.
        InitializeComponent();
    }
}
