/*
 * Code-behind for a XAML user control; the class handles no events itself.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main;

/// <summary>
/// Interaction logic for ForecastListEditView.xaml
/// </summary>
public partial class ForecastListEditView : NorrorelUserControl
{
    public ForecastListEditView()
    {
        // Loads the matching markup into this control.
        InitializeComponent();
    }
}
