/*
 * Code-behind for a XAML user control; it only loads the markup on construction.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Customers;

/// <summary>
/// Interaction logic for CustomerParametersView.xaml
/// </summary>
public partial class CustomerParametersView : NorrorelUserControl
{
    public CustomerParametersView()
    {
        // Generated method that reads the paired XAML file.
        InitializeComponent();
    }
}
