using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Management;

/// <summary>
/// Interaction logic for SetPasswordDialogView.xaml
/// </summary>
public partial class SetPasswordDialogView : NorrorelUserControl
{
    public SetPasswordDialogView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
