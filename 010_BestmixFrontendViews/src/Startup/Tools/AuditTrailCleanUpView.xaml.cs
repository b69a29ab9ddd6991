using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Startup.Tools;

/// <summary>
/// Interaction logic for AuditTrailCleanUpView.xaml
/// </summary>
public partial class AuditTrailCleanUpView : NorrorelUserControl
{
    public AuditTrailCleanUpView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
