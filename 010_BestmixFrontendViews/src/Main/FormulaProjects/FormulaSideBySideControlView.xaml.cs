/*
 * Code-behind for a XAML user control; it adds no behaviour to its base control.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.FormulaProjects;

/// <summary>
/// Interaction logic for FormulaSideBySideControlView.xaml
/// </summary>
public partial class FormulaSideBySideControlView : NorrorelUserControl
{
    public FormulaSideBySideControlView()
    {
        // Creates the elements declared in the matching markup.
        InitializeComponent();
    }
}
