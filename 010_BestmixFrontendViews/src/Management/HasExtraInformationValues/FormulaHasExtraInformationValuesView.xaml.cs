/*
 * Code-behind for a NorrorelUserControl; each new instance builds its element tree from the paired
 * XAML, and this code contributes no further logic or state.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Management.HasExtraInformationValues;

/// <summary>
/// Interaction logic for FormulaHasExtraInformationValuesView.xaml
/// </summary>
public partial class FormulaHasExtraInformationValuesView : NorrorelUserControl
{
    public FormulaHasExtraInformationValuesView()
    {
        // Generated loader; named-element fields remain null until it has executed.
        InitializeComponent();
    }
}
