using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Procision.Lots;

/// <summary>
/// Interaction logic for LotEditView.xaml
/// </summary>
public partial class LotEditView : NorrorelUserControl
{
    public LotEditView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
