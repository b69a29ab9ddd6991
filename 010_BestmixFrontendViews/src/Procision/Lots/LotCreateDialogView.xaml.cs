using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Procision.Lots;

/// <summary>
/// Interaction logic for LotCreateDialogView.xaml
/// </summary>
public partial class LotCreateDialogView : NorrorelUserControl
{
    public LotCreateDialogView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
