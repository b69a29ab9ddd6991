/*
 * Recipe variant of the loading sheet tab. It takes the recipe template from the controller and
 * uses the template's sub-tab settings to decide whether the Options and Composition tabs are
 * shown and which of them opens first.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Attributes;
using Bestmix.Domain.NorrorelEnums.TabKeys;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

[UseViewFrom(typeof(FormulaLoadingSheetViewModel<>))]
public sealed class RecipeLoadingSheetViewModel : FormulaLoadingSheetViewModel<Recipe>
{
    #region Private members
    private readonly RecipeTemplate _recipeTemplate;
    #endregion Private members

    #region Constructors
    public RecipeLoadingSheetViewModel(FormulaEditController controller)
        : base(controller)
    {
        // The as-cast gives null for a non-recipe template; the visibility properties then return
        // false and no default tab is chosen.
        _recipeTemplate = controller.FormulaRelatedTemplate as RecipeTemplate;
    }
    #endregion

    #region Public Properties
    /// <summary>
    /// The ?? false fallback hides each tab when the template or any settings level is missing.
    /// </summary>
    public override bool IsOptionsTabVisible => _recipeTemplate?.TemplateSettings?.SubTabSettings?.IsTabVisible(FormulaSubTabKey.LoadingSheetOptions.Name) ?? false;

    public override bool IsCompositionTabVisible => _recipeTemplate?.TemplateSettings?.SubTabSettings?.IsTabVisible(FormulaSubTabKey.LoadingSheetComposition.Name) ?? false;
    #endregion Public Properties

    #region Overrides
    protected override void ActivateDefaultTab()
    {
        // Indices are Options 0 and Composition 1; a missing template or settings selects no tab.
        switch (_recipeTemplate?.TemplateSettings?.SubTabSettings?.GetDefaultSubTabName(FormulaTabKey.LoadingSheet.Name))
        {
            case nameof(FormulaSubTabKey.LoadingSheetOptions):
                SelectedTabIndex = 0;
                break;
            case nameof(FormulaSubTabKey.LoadingSheetComposition):
                SelectedTabIndex = 1;
                break;

            default:
                // An unrecognised default name also lands here; unlike the internal constraints
                // tab, there is no fallback to the first tab.
                SelectedTabIndex = -1;
                break;
        }
    }
    #endregion Overrides
}
