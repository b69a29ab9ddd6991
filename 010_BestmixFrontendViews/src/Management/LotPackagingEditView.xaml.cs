using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Management;

/// <summary>
/// Interaction logic for LotPackagingEditView.xaml
/// </summary>
public partial class LotPackagingEditView : NorrorelUserControl
{
    public LotPackagingEditView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
