/*
 * Control code-behind with an empty body apart from the standard XAML load in its constructor.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Multiblend.NutrientDetail;

/// <summary>
/// Interaction logic for MultiblendNutrientDetailControlView.xaml
/// </summary>
public partial class MultiblendNutrientDetailControlView : NorrorelUserControl
{
    public MultiblendNutrientDetailControlView()
    {
        // Connects the markup to this instance.
        InitializeComponent();
    }
}
