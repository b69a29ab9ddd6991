/*
 * Code-behind for a Norrorel user control; the constructor only calls InitializeComponent to load
 * the XAML content and adds no further logic.
 */
using System.Windows;

namespace Bestmix.Frontend.Views.Common.QueryDefinitionControl.Dialogs;

/// <summary>
/// Interaction logic for QueryDefinitionSetNutrientConditionsDialogView.xaml
/// </summary>
public partial class QueryDefinitionSetNutrientConditionsDialogView : Norrorel.Framework.Frontend.WpfControls.Controls.NorrorelUserControl
{
    public QueryDefinitionSetNutrientConditionsDialogView()
    {
        InitializeComponent();
    }
}
