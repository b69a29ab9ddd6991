/*
 * NorrorelUserControl whose code-behind only loads the XAML content in the constructor.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Management.SecurityRoles;

/// <summary>
/// Interaction logic for SecurityRoleEditView.xaml
/// </summary>
public partial class SecurityRoleEditView : NorrorelUserControl
{
    public SecurityRoleEditView()
    {
        // Loads the generated markup.
        InitializeComponent();
    }
}
