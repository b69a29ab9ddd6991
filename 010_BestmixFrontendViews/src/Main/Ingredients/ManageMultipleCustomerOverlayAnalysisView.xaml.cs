/*
 * WPF code-behind with no logic of its own; the control's content comes entirely from its XAML.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Ingredients;

/// <summary>
/// Interaction logic for ManageMultipleCustomerOverlayAnalysisView.xaml
/// </summary>
public partial class ManageMultipleCustomerOverlayAnalysisView : NorrorelUserControl
{
    public ManageMultipleCustomerOverlayAnalysisView()
    {
        // Parses and attaches that markup.
        InitializeComponent();
    }
}
