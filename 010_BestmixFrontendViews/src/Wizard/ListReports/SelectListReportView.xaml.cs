using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Wizard.ListReports;

/// <summary>
/// Interaction logic for SelectListReportView.xaml
/// </summary>
public partial class SelectListReportView : NorrorelUserControl
{
    public SelectListReportView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
