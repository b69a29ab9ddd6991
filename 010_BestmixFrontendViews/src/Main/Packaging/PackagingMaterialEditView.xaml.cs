using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Packaging;

/// <summary>
/// Interaction logic for PackagingMaterialEditView.xaml
/// </summary>
public partial class PackagingMaterialEditView : NorrorelUserControl
{
    public PackagingMaterialEditView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
