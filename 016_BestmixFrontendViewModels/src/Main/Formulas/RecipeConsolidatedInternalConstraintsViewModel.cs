/*
 * Recipe variant of the consolidated internal constraints view model, which has a Sum sub-tab and
 * a Ratio sub-tab. It reads the recipe template from the controller once. That template's sub-tab
 * settings then decide both which tabs are visible and which tab opens by default. It also
 * supplies grid-setting keys and recipe permission checks to the base.
 */
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.TabKeys;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

[UseViewFrom(typeof(FormulaConsolidatedInternalConstraintsViewModel<>))]
public sealed class RecipeConsolidatedInternalConstraintsViewModel : FormulaConsolidatedInternalConstraintsViewModel<Recipe>
{
    private readonly RecipeTemplate _recipeTemplate;
    public RecipeConsolidatedInternalConstraintsViewModel(FormulaEditController controller, FormulaOpenedFrom formulaOpenedFrom)
        : base(controller, formulaOpenedFrom)
    {
        // An explicit cast, so a non-null FormulaRelatedTemplate of any other type throws
        // InvalidCastException here.
        _recipeTemplate = (RecipeTemplate)controller.FormulaRelatedTemplate;
    }
    
    public override NorrorelUserSettingKey SumGridSettingKey => Controller.GetOrCreateUserTemplateKey(UserSettingKey.Formula_Edit_PercentageInternalConstraintSumCompositionGrid);
    
    public override NorrorelUserSettingKey RatioGridSettingKey => Controller.GetOrCreateUserTemplateKey(UserSettingKey.Formula_Edit_PercentageInternalConstraintRatioCompositionGrid);
    
    /// <summary>
    /// Each null-conditional step falls back to false, so a missing template, settings object or
    /// sub-tab settings hides the tab.
    /// </summary>
    public override bool IsSumTabVisible => _recipeTemplate?.TemplateSettings?.SubTabSettings?.IsTabVisible(FormulaSubTabKey.ConsolidatedInternalConstraintsSum.Name) ?? false;

    public override bool IsRatioTabVisible => _recipeTemplate?.TemplateSettings?.SubTabSettings?.IsTabVisible(FormulaSubTabKey.ConsolidatedInternalConstraintsRatio.Name) ?? false;
    
    protected override bool HasFunctionManageLowerAndUpperLimits => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ManageLowerAndUpperLimits);
    
    protected override bool HasFunctionShowPrices => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ShowPrices);
    
    protected override bool HasFunctionColumnRootMinMax => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ManageRootMinMax);

    protected override void ActivateDefaultTab()
    {
        var defaultSubTabName = _recipeTemplate.TemplateSettings.SubTabSettings.GetDefaultSubTabName(FormulaTabKey.ConsolidatedInternalConstraints.Name);

        // Example: a default of "ConsolidatedInternalConstraintsRatio" selects index 1. The Sum
        // name, an unknown name or null all select index 0.
        switch (defaultSubTabName)
        {
            case "ConsolidatedInternalConstraintsSum":
                SelectedSubTabIndex = 0;
                break;
            case "ConsolidatedInternalConstraintsRatio":
                SelectedSubTabIndex = 1;
                break;
            default:
                SelectedSubTabIndex = 0;
                break;
        }
    }
}
