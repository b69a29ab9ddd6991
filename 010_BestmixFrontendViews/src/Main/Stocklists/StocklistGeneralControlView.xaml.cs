using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Stocklists;

/// <summary>
/// Interaction logic for StocklistGeneralControlView.xaml
/// </summary>
public partial class StocklistGeneralControlView : NorrorelUserControl
{
    public StocklistGeneralControlView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
