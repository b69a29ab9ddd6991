using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Procision.Lots;

/// <summary>
/// Interaction logic for LotParameterView.xaml
/// </summary>
public partial class LotParameterView : NorrorelUserControl
{
    public LotParameterView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
