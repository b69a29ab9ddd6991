/*
 * Builds the Swing tab for a recipe as a container of up to three sub-tabs: materials, nutrients
 * and external materials. The constructor reads which sub-tabs the recipe template shows and which
 * one is the default, creates a view model for each visible sub-tab in a fixed order, then
 * activates the default. When an entity is opened, the same visibility flags decide which sub-tab
 * view models receive it, one after another. SwingWarningVisible is recomputed from the working
 * data set on every read.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Helpers.Swing;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using NorrorelEnums = Bestmix.Domain.NorrorelEnums;
using Helpers = Bestmix.Domain.Helpers;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.Swing;

public sealed class RecipeSwingViewModel : FormulaEditViewModelPartBase<Recipe>
{
    /// <summary>
    /// These flags are fixed at construction and decide both which sub-tab fields get created and
    /// which sub-tabs are notified on entity open, so a false flag means the matching field stays
    /// null.
    /// </summary>
    private readonly bool _isMaterialTabVisible;
    private readonly bool _isNutrientTabVisible;
    private readonly bool _isExternalMaterialTabVisible;
    private readonly string _defaultSubTabName;

    private RecipeSwingMaterialTabViewModel _materialTabViewModel;
    private RecipeSwingNutrientTabViewModel _nutrientTabViewModel;
    private RecipeSwingExternalMaterialTabViewModel _externalMaterialTabViewModel;

    /// <summary>
    /// True only when swing is enabled and the configured swing type name equals the animal type's
    /// name; nothing is cached, so each read queries the working data set again.
    /// </summary>
    public bool SwingWarningVisible =>
        new Domain.Helpers.WorkingDataSet(ClientContext).SwingEnabled()
        && new Domain.Helpers.WorkingDataSet(ClientContext).SwingTypeName == NorrorelEnums.BestmixSwingType.AnimalType.Name;

    public RecipeSwingViewModel(
        FormulaEditController controller,
        RecipeSwingHelper swingHelper,
        RecipeSwingVisualValueHelper swingVisualValueHelper)
    {
        // The null-conditional reads below allow a missing template or missing settings and treat
        // every sub-tab as hidden. The default-name lookup reads them the same way and leaves the
        // default sub-tab name null when they are missing.
        var recipeTemplate = (RecipeTemplate)controller.FormulaRelatedTemplate;

        _isMaterialTabVisible = recipeTemplate?.TemplateSettings?.SubTabSettings?.IsTabVisible(NorrorelEnums.TabKeys.FormulaSubTabKey.Materials.Name) ?? false;
        _isNutrientTabVisible = recipeTemplate?.TemplateSettings?.SubTabSettings?.IsTabVisible(NorrorelEnums.TabKeys.FormulaSubTabKey.Nutrients.Name) ?? false;
        _isExternalMaterialTabVisible = recipeTemplate?.TemplateSettings?.SubTabSettings?.IsTabVisible(NorrorelEnums.TabKeys.FormulaSubTabKey.IngredientsSum.Name) ?? false;
        _defaultSubTabName = recipeTemplate?.TemplateSettings?.SubTabSettings?.GetDefaultSubTabName(NorrorelEnums.TabKeys.FormulaTabKey.Swing.Name);

        // Order matters: AddSubTabs needs the flags set above, and ActivateDefaultSubTab reads the
        // fields that AddSubTabs creates, so swapping these calls would leave it seeing only null
        // fields.
        AddSubTabs(controller, swingHelper, swingVisualValueHelper);
        ActivateDefaultSubTab();
    }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_Swing;

    /// <summary>
    /// Sub-tabs are awaited one at a time in the order they were added, and only those whose flag
    /// is set, since hidden sub-tabs have no view model to call.
    /// </summary>
    protected override async Task OnAfterEntityOpen()
    {
        if (_isMaterialTabVisible)
        {
            await _materialTabViewModel.OnAfterEntityOpen(Entity);
        }
        if (_isNutrientTabVisible)
        {
            await _nutrientTabViewModel.OnAfterEntityOpen(Entity);
        }
        if (_isExternalMaterialTabVisible)
        {
            await _externalMaterialTabViewModel.OnAfterEntityOpen(Entity);
        }
    }

    private void AddSubTabs(
        FormulaEditController controller,
        RecipeSwingHelper swingHelper,
        RecipeSwingVisualValueHelper swingVisualValueHelper)
    {
        // Each view model is built and added to Items only when its flag is set, and all of them
        // share the same controller and helpers.
        if (_isMaterialTabVisible)
        {
            _materialTabViewModel = new RecipeSwingMaterialTabViewModel(controller, swingHelper, swingVisualValueHelper);
            Items.Add(_materialTabViewModel);
        }
        if (_isNutrientTabVisible)
        {
            _nutrientTabViewModel = new RecipeSwingNutrientTabViewModel(controller, swingHelper, swingVisualValueHelper);
            Items.Add(_nutrientTabViewModel);
        }
        if (_isExternalMaterialTabVisible)
        {
            _externalMaterialTabViewModel = new RecipeSwingExternalMaterialTabViewModel(controller, swingHelper, swingVisualValueHelper);
            Items.Add(_externalMaterialTabViewModel);
        }
    }

    private void ActivateDefaultSubTab()
    {
        // The name is compared with the sub-key member identifiers. A null or unmatched name
        // leaves ActiveItem unchanged, and a name for a hidden sub-tab assigns its still-null
        // field.
        switch (_defaultSubTabName)
        {
            case nameof(NorrorelEnums.TabKeys.FormulaSubTabKey.Materials):
                ActiveItem = _materialTabViewModel;
                break;
            case nameof(NorrorelEnums.TabKeys.FormulaSubTabKey.Nutrients):
                ActiveItem = _nutrientTabViewModel;
                break;
            case nameof(NorrorelEnums.TabKeys.FormulaSubTabKey.IngredientsSum):
                ActiveItem = _externalMaterialTabViewModel;
                break;
        }
    }
}
