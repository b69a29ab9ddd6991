using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main;

/// <summary>
/// Interaction logic for ResetOverlaysWithSelectFromListDialogView.xaml
/// </summary>
public partial class ResetOverlaysWithSelectFromListDialogView : NorrorelUserControl
{
    public ResetOverlaysWithSelectFromListDialogView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
