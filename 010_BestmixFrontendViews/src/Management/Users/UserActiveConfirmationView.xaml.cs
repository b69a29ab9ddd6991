/*
 * NorrorelUserControl code-behind; the constructor just builds the control's content from its
 * XAML.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Management.Users;

/// <summary>
/// Interaction logic for UserActiveConfirmationView.xaml
/// </summary>
public partial class UserActiveConfirmationView : NorrorelUserControl
{
    public UserActiveConfirmationView()
    {
        // Generated from the markup.
        InitializeComponent();
    }
}
