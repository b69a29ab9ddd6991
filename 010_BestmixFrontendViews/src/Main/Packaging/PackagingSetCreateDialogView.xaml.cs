using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Packaging;

/// <summary>
/// Interaction logic for PackagingSetCreateDialogView.xaml
/// </summary>
public partial class PackagingSetCreateDialogView : NorrorelUserControl
{
    public PackagingSetCreateDialogView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
