using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Packaging;

/// <summary>
/// Interaction logic for PackagingMaterialGeneralView.xaml
/// </summary>
public partial class PackagingMaterialGeneralView : NorrorelUserControl
{
    public PackagingMaterialGeneralView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
