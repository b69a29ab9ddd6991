using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main;

/// <summary>
/// Interaction logic for SupplierEditView.xaml
/// </summary>
public partial class SupplierEditView : NorrorelUserControl
{
    public SupplierEditView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
