using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Management.SiteManagement;

/// <summary>
/// Interaction logic for StorageBinEditView.xaml
/// </summary>
public partial class StorageBinEditView : NorrorelUserControl
{
    public StorageBinEditView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
