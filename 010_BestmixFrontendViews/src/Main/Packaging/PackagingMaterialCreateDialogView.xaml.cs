using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Packaging;

/// <summary>
/// Interaction logic for PackagingMaterialCreateDialogView.xaml
/// </summary>
public partial class PackagingMaterialCreateDialogView : NorrorelUserControl
{
    public PackagingMaterialCreateDialogView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
