/*
 * Code-behind for a XAML user control; the class adds no behaviour to its base control.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Customers;

/// <summary>
/// Interaction logic for CustomerLocationsView.xaml
/// </summary>
public partial class CustomerLocationsView : NorrorelUserControl
{
    public CustomerLocationsView()
    {
        // Loads the matching XAML into this control.
        InitializeComponent();
    }
}
