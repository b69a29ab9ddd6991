using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Wizard.Query;

/// <summary>
/// Interaction logic for SaveSelectionView.xaml
/// </summary>
public partial class SaveSelectionView : NorrorelUserControl
{
    public SaveSelectionView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
