using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Packaging;

/// <summary>
/// Interaction logic for PackagingSetIntermediateView.xaml
/// </summary>
public partial class PackagingSetIntermediateView : NorrorelUserControl
{
    public PackagingSetIntermediateView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
