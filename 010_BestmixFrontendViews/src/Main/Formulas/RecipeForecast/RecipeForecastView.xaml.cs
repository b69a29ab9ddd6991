/*
 * Code-behind for RecipeForecastView; its constructor only loads the control's XAML markup.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Formulas.RecipeForecast;

/// <summary>
/// Interaction logic for RecipeForecastView.xaml
/// </summary>
public partial class RecipeForecastView : NorrorelUserControl
{
    public RecipeForecastView()
    {
        // Creates the visual content declared in markup before use.
        InitializeComponent();
    }
}
