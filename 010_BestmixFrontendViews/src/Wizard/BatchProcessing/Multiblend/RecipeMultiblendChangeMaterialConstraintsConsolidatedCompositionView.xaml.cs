/*
 * WPF view class for RecipeMultiblendChangeMaterialConstraintsConsolidatedCompositionView, derived
 * from NorrorelUserControl; its constructor does nothing except load the paired XAML markup.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Wizard.BatchProcessing.Multiblend;

/// <summary>
/// Interaction logic for RecipeMultiblendChangeMaterialConstraintsConsolidatedCompositionView.xaml
/// </summary>
public partial class RecipeMultiblendChangeMaterialConstraintsConsolidatedCompositionView : NorrorelUserControl
{
    public RecipeMultiblendChangeMaterialConstraintsConsolidatedCompositionView()
    {
        // Named elements declared in that markup stay null until this call returns, so any code
        // using them goes after it.
        InitializeComponent();
    }
}
