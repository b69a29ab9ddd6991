using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Management;

/// <summary>
/// Interaction logic for ChangeCodeDeclarationSubEntityDialogView.xaml
/// </summary>
public partial class ChangeCodeDeclarationSubEntityDialogView : NorrorelUserControl
{
    public ChangeCodeDeclarationSubEntityDialogView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
