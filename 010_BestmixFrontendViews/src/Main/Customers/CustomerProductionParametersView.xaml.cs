/*
 * Code-behind for a user control whose whole layout and bindings live in its XAML file.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Customers;

/// <summary>
/// Interaction logic for CustomerProductionParametersView.xaml
/// </summary>
public partial class CustomerProductionParametersView : NorrorelUserControl
{
    public CustomerProductionParametersView()
    {
        // Loads the markup and creates its elements here.
        InitializeComponent();
    }
}
