using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Management;

/// <summary>
/// Interaction logic for ParameterExpressionsHelpView.xaml
/// </summary>
public partial class ParameterExpressionsHelpView : NorrorelUserControl
{
    public ParameterExpressionsHelpView()
    {
        // Builds the XAML tree; named elements exist only after this call.
        InitializeComponent();
    }
}
