using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main;

/// <summary>
/// Interaction logic for AuditTrailHistoryView.xaml
/// </summary>
public partial class AuditTrailHistoryView : NorrorelUserControl
{
    public AuditTrailHistoryView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
