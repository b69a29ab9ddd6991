/*
 * Code-behind that only loads this user control's XAML markup; no other code runs here.
 */
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Common;

/// <summary>
/// Interaction logic for ParametersFromTemplateView.xaml
/// </summary>
public partial class ParametersFromTemplateView : NorrorelUserControl
{
    public ParametersFromTemplateView()
    {
        InitializeComponent();
    }
}
