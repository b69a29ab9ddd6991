/*
 * WPF view class for RecipeProcessingReplaceMaterialsView; the constructor just loads the paired
 * XAML markup and adds no logic.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Wizard.BatchProcessingPerf.ChangeComposition.RecipeComposition;

/// <summary>
/// Interaction logic for RecipeProcessingReplaceMaterialsView.xaml
/// </summary>
public partial class RecipeProcessingReplaceMaterialsView : NorrorelUserControl
{
    public RecipeProcessingReplaceMaterialsView()
    {
        // Named elements from the markup are unset before this call completes.
        InitializeComponent();
    }
}
