using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Packaging;

/// <summary>
/// Interaction logic for PackagingMaterialIntermediateView.xaml
/// </summary>
public partial class PackagingMaterialIntermediateView : NorrorelUserControl
{
    public PackagingMaterialIntermediateView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
