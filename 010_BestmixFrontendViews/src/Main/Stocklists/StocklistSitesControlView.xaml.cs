using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Stocklists;

/// <summary>
/// Interaction logic for StocklistSitesControlView.xaml
/// </summary>
public partial class StocklistSitesControlView : NorrorelUserControl
{
    public StocklistSitesControlView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
