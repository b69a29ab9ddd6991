/*
 * WPF user control on NorrorelUserControl; the constructor only loads the XAML-declared content.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Management.Users;

/// <summary>
/// Interaction logic for UserEditView.xaml
/// </summary>
public partial class UserEditView : NorrorelUserControl
{
    public UserEditView()
    {
        // Without it nothing renders.
        InitializeComponent();
    }
}
