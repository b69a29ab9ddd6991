/*
 * WPF user control on NorrorelUserControl; constructing it just loads the element tree from its
 * XAML.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Management.SecurityRoles;

/// <summary>
/// Interaction logic for PermissionSetView.xaml
/// </summary>
public partial class PermissionSetView : NorrorelUserControl
{
    public PermissionSetView()
    {
        InitializeComponent();
    }
}
