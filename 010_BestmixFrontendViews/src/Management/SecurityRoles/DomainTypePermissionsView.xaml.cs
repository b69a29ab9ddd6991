using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Management.SecurityRoles;

/// <summary>
/// Interaction logic for DomainTypePermissionsView.xaml
/// </summary>
public partial class DomainTypePermissionsView : NorrorelUserControl
{
    public DomainTypePermissionsView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
