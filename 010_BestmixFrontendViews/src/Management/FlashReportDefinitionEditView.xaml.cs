/*
 * Constructs the flash report definition editing control, naming its base class fully qualified,
 * by loading its XAML.
 */
using System.Windows.Controls;

namespace Bestmix.Frontend.Views.Management;

/// <summary>
/// Interaction logic for FlashReportDefinitionEditView.xaml
/// </summary>
public partial class FlashReportDefinitionEditView : Norrorel.Framework.Frontend.WpfControls.Controls.NorrorelUserControl
{
    public FlashReportDefinitionEditView()
    {
        InitializeComponent();
    }
}
