/*
 * WPF view class for IngredientDetailProcessingView, a NorrorelUserControl whose constructor just
 * loads its matching XAML markup.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Wizard.BatchProcessingPerf.IngredientDetail;

/// <summary>
/// Interaction logic for IngredientDetailProcessingView.xaml
/// </summary>
public partial class IngredientDetailProcessingView : NorrorelUserControl
{
    public IngredientDetailProcessingView()
    {
        // Named elements from the markup stay null until this returns.
        InitializeComponent();
    }
}
