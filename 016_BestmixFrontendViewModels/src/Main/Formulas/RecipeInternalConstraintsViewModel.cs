/*
 * Recipe variant of the internal constraints tab. It takes the recipe template from the controller
 * and uses its sub-tab settings to show the Sum, Ratio, Combination and Nutrient Contribution tabs
 * and to pick which one opens first. Grid setting keys are the shared formula keys passed through
 * the controller. The limits, prices and root min/max columns are gated on recipe function
 * permissions.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Attributes;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.TabKeys;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

[UseViewFrom(typeof(FormulaInternalConstraintsViewModel<>))]
public sealed class RecipeInternalConstraintsViewModel : FormulaInternalConstraintsViewModel<Recipe>
{
    #region Private members
    private readonly RecipeTemplate _recipeTemplate;
    #endregion Private members

    #region Constructors
    public RecipeInternalConstraintsViewModel(FormulaEditController controller, FormulaOpenedFrom formulaOpenedFrom) 
        : base (controller, formulaOpenedFrom)
    {
        // The as-cast yields null when the controller's template is not a RecipeTemplate; every
        // member below null-propagates, so this hides all sub-tabs.
        _recipeTemplate = controller.FormulaRelatedTemplate as RecipeTemplate;
    }
    #endregion

    #region Overrides
    #region UserSettings
    /// <summary>
    /// Each grid key is derived by the controller from a shared formula key rather than a
    /// recipe-specific one.
    /// </summary>
    public override NorrorelUserSettingKey SumGridSettingKey => Controller.GetOrCreateUserTemplateKey(UserSettingKey.Formula_Edit_PercentageInternalConstraintMainSumCompositionGrid);

    public override NorrorelUserSettingKey RatioGridSettingKey => Controller.GetOrCreateUserTemplateKey(UserSettingKey.Formula_Edit_PercentageInternalConstraintMainRatioCompositionGrid);

    public override NorrorelUserSettingKey MainCombGridSettingKey => Controller.GetOrCreateUserTemplateKey(UserSettingKey.Formula_Edit_PercentageIcMainCombCompositionGrid);

    public override NorrorelUserSettingKey NutrientContributionGridSettingKey => Controller.GetOrCreateUserTemplateKey(UserSettingKey.Formula_Edit_PercentageInternalConstraintMainNutrientContributionCompositionGrid);
    #endregion UserSettings

    #region TabControl
    /// <summary>
    /// A missing template or settings makes the ?? operator return false, so the tab is hidden
    /// rather than shown.
    /// </summary>
    public override bool IsSumTabVisible => _recipeTemplate?.TemplateSettings?.SubTabSettings?.IsTabVisible(FormulaSubTabKey.InternalConstraintsSum.Name) ?? false;

    public override bool IsRatioTabVisible => _recipeTemplate?.TemplateSettings?.SubTabSettings?.IsTabVisible(FormulaSubTabKey.InternalConstraintsRatio.Name) ?? false;

    /// <summary>
    /// Both conditions must hold: without integer optimization the tab stays hidden whatever the
    /// template says.
    /// </summary>
    public override bool IsCombinationTabVisible => HasIntegerOptimization
                                                    && (_recipeTemplate?.TemplateSettings?.SubTabSettings?.IsTabVisible(FormulaSubTabKey.InternalConstraintsCombination.Name) ?? false);

    public override bool IsNutrientContributionTabVisible => _recipeTemplate?.TemplateSettings?.SubTabSettings?.IsTabVisible(FormulaSubTabKey.InternalConstraintsNutrientContribution.Name) ?? false;
    #endregion

    #region Permissions
    protected override bool HasFunctionManageLowerAndUpperLimits => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ManageLowerAndUpperLimits, false);

    protected override bool HasFunctionShowPrices => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ShowPrices, false);

    protected override bool HasFunctionColumnRootMinMax => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ManageRootMinMax, false);
    #endregion

    /// <summary>
    /// Like the visibility properties, a missing template or settings falls back to the Sum tab.
    /// </summary>
    protected override void ActivateDefaultTab()
    {
        // The cases match only when the returned default name equals the identifier text of the
        // FormulaSubTabKey member.
        switch (_recipeTemplate?.TemplateSettings?.SubTabSettings?.GetDefaultSubTabName(FormulaTabKey.InternalConstraints.Name))
        {
            case nameof(FormulaSubTabKey.InternalConstraintsSum):
                // The indices follow the fixed order Sum 0, Ratio 1, Combination 2, Nutrient
                // Contribution 3.
                SelectedSubTabIndex = 0;
                break;
            case nameof(FormulaSubTabKey.InternalConstraintsRatio):
                SelectedSubTabIndex = 1;
                break;
            case nameof(FormulaSubTabKey.InternalConstraintsCombination):
                if (HasIntegerOptimization)
                {
                    SelectedSubTabIndex = 2;
                    break;
                }
                // A Combination default without integer optimization would point at a hidden tab,
                // so it falls through to index 0.
                goto default;
            case nameof(FormulaSubTabKey.InternalConstraintsNutrientContribution):
                SelectedSubTabIndex = 3;
                break;

            // A null result or any unknown name lands here.
            default:
                SelectedSubTabIndex = 0;
                break;
        }
    }
    #endregion
}
