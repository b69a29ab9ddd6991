/*
 * A NorrorelUserControl whose constructor loads the companion XAML, so the markup alone defines
 * what this control displays.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Management.Labels;

/// <summary>
/// Interaction logic for LayoutComponentEditView.xaml
/// </summary>
public partial class LayoutComponentEditView : NorrorelUserControl
{
    public LayoutComponentEditView()
    {
        // Named elements stay unset until this call has run.
        InitializeComponent();
    }
}
