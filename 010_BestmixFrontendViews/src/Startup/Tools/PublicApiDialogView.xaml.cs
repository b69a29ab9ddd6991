using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Startup.Tools;

/// <summary>
/// Interaction logic for PublicApiDialogView.xaml
/// </summary>
public partial class PublicApiDialogView : NorrorelUserControl
{
    public PublicApiDialogView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
