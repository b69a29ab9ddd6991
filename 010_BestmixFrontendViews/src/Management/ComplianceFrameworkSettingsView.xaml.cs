/*
 * Constructs a framework settings control by loading its XAML markup.
 */
using System.Windows.Controls;

namespace Bestmix.Frontend.Views.Management;

public partial class ComplianceFrameworkSettingsView : UserControl
{
    public ComplianceFrameworkSettingsView() => InitializeComponent();
}
