/*
 * WPF view class for IngredientAllergensProcessingView, a NorrorelUserControl whose constructor
 * only loads its paired XAML markup.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Wizard.BatchProcessingPerf.IngredientAllergens;

/// <summary>
/// Interaction logic for IngredientAllergensProcessingView.xaml
/// </summary>
public partial class IngredientAllergensProcessingView : NorrorelUserControl
{
    public IngredientAllergensProcessingView()
    {
        // Named elements declared in the markup exist only once this call returns.
        InitializeComponent();
    }
}
