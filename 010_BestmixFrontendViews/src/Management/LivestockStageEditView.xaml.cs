using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Management;

/// <summary>
/// Interaction logic for LivestockStageEditView.xaml
/// </summary>
public partial class LivestockStageEditView : NorrorelUserControl
{
    public LivestockStageEditView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
