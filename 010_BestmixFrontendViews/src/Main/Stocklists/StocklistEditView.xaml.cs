using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Stocklists;

/// <summary>
/// Interaction logic for StocklistEditView.xaml
/// </summary>
public partial class StocklistEditView : NorrorelUserControl
{
    public StocklistEditView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
