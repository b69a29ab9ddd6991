using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Startup.Tools;

/// <summary>
/// Interaction logic for BulkBlendingDialogView.xaml
/// </summary>
public partial class BulkBlendingDialogView : NorrorelUserControl
{
    public BulkBlendingDialogView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
