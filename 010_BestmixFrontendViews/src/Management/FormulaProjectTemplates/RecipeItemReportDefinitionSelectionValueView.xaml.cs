/*
 * Partial WPF user control view whose constructor performs no work beyond the inherited base
 * construction.
 */
using System.Windows;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Management.FormulaProjectTemplates;

public partial class RecipeItemReportDefinitionSelectionValueView : NorrorelUserControl
{
    public RecipeItemReportDefinitionSelectionValueView()
    {
    }
}
