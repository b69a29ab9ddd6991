using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Formulas;

/// <summary>
/// Interaction logic for PackagingSetExtraInformationView.xaml
/// </summary>
public partial class PackagingSetExtraInformationView : NorrorelUserControl
{
    public PackagingSetExtraInformationView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
