using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Management.SiteManagement;

/// <summary>
/// Interaction logic for DosingPlaceEditView.xaml
/// </summary>
public partial class DosingPlaceEditView : NorrorelUserControl
{
    public DosingPlaceEditView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
