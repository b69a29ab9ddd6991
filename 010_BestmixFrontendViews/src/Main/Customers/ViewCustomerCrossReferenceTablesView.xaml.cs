/*
 * Code-behind for a XAML user control; all of its content and bindings are declared in the markup.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Customers;

/// <summary>
/// Interaction logic for ViewCustomerCrossReferenceTablesView.xaml
/// </summary>
public partial class ViewCustomerCrossReferenceTablesView : NorrorelUserControl
{
    public ViewCustomerCrossReferenceTablesView()
    {
        // Loads the paired XAML into this instance.
        InitializeComponent();
    }
}
