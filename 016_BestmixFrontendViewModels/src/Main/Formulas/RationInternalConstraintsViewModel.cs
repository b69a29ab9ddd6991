/*
 * Adapts the internal constraints screen to rations and reuses the generic view. The ration
 * template is taken from the controller once, at construction, and its sub-tab settings decide
 * which of the four sub-tabs are visible and which one opens first. Each grid's saved layout key
 * is re-chosen on every read: a ration-specific key when the ration has absolute composition,
 * otherwise the shared percentage formula key. The combination sub-tab additionally needs integer
 * optimization.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Attributes;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using TabKeys = Bestmix.Domain.NorrorelEnums.TabKeys;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

[UseViewFrom(typeof(FormulaInternalConstraintsViewModel<>))]
public sealed class RationInternalConstraintsViewModel : FormulaInternalConstraintsViewModel<Ration>
{
    private readonly RationTemplate? _rationTemplate;

    public RationInternalConstraintsViewModel(FormulaEditController controller, FormulaOpenedFrom formulaOpenedFrom)
        : base(controller, formulaOpenedFrom)
    {
        // A null template stays null, but a non-null template of another type makes this cast
        // throw.
        _rationTemplate = (RationTemplate?)controller.FormulaRelatedTemplate;
    }

    #region Grid settings

    /// <summary>
    /// Because this is evaluated on each read, changing HasAbsoluteComposition switches the grid to
    /// a different saved layout.
    /// </summary>
    public override NorrorelUserSettingKey SumGridSettingKey => Entity.HasAbsoluteComposition
        ? Controller.GetOrCreateUserTemplateKey(UserSettingKey.Ration_Edit_AbsoluteInternalConstraintMainSumCompositionGrid)
        : Controller.GetOrCreateUserTemplateKey(UserSettingKey.Formula_Edit_PercentageInternalConstraintMainSumCompositionGrid);
    public override NorrorelUserSettingKey RatioGridSettingKey => Entity.HasAbsoluteComposition
        ? Controller.GetOrCreateUserTemplateKey(UserSettingKey.Ration_Edit_AbsoluteInternalConstraintMainRatioCompositionGrid)
        : Controller.GetOrCreateUserTemplateKey(UserSettingKey.Formula_Edit_PercentageInternalConstraintMainRatioCompositionGrid);
    public override NorrorelUserSettingKey MainCombGridSettingKey => Entity.HasAbsoluteComposition
        ? Controller.GetOrCreateUserTemplateKey(UserSettingKey.Ration_Edit_AbsoluteIcMainCombCompositionGrid)
        : Controller.GetOrCreateUserTemplateKey(UserSettingKey.Formula_Edit_PercentageIcMainCombCompositionGrid);
    public override NorrorelUserSettingKey NutrientContributionGridSettingKey => Entity.HasAbsoluteComposition
        ? Controller.GetOrCreateUserTemplateKey(UserSettingKey.Ration_Edit_AbsoluteInternalConstraintMainNutrientContributionCompositionGrid)
        : Controller.GetOrCreateUserTemplateKey(UserSettingKey.Formula_Edit_PercentageInternalConstraintMainNutrientContributionCompositionGrid);
    #endregion

    #region Grid visability
    /// <summary>
    /// A missing template, settings or sub-tab settings yields false, which hides the tab.
    /// </summary>
    public override bool IsSumTabVisible => _rationTemplate?.TemplateSettings?.SubTabSettings?.IsTabVisible(TabKeys.FormulaSubTabKey.InternalConstraintsSum.Name) ?? false;
    public override bool IsRatioTabVisible => _rationTemplate?.TemplateSettings?.SubTabSettings?.IsTabVisible(TabKeys.FormulaSubTabKey.InternalConstraintsRatio.Name) ?? false;
    /// <summary>
    /// Without integer optimization the tab stays hidden whatever the template says.
    /// </summary>
    public override bool IsCombinationTabVisible => HasIntegerOptimization
                                                 && (_rationTemplate?.TemplateSettings?.SubTabSettings?.IsTabVisible(TabKeys.FormulaSubTabKey.InternalConstraintsCombination.Name) ?? false);
    public override bool IsNutrientContributionTabVisible => _rationTemplate?.TemplateSettings?.SubTabSettings?.IsTabVisible(TabKeys.FormulaSubTabKey.InternalConstraintsNutrientContribution.Name) ?? false;
    #endregion

    #region Function premissions
    /// <summary>
    /// Ration-specific permissions replace the formula ones used by the base class.
    /// </summary>
    protected override bool HasFunctionManageLowerAndUpperLimits => Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_ManageLowerAndUpperLimits);
    protected override bool HasFunctionShowPrices => Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_ShowPrices);
    #endregion

    #region Tabs Activation
    protected override void ActivateDefaultTab()
    {
        // Unlike the visibility properties, this requires the template, its settings and its
        // sub-tab settings to be non-null, or a NullReferenceException follows.
        var defaultSubTabName = _rationTemplate!.TemplateSettings.SubTabSettings.GetDefaultSubTabName(TabKeys.FormulaTabKey.InternalConstraints.Name);

        // Sub-tab names map to fixed indices: 0 Sum, 1 Ratio, 2 Combination, 3
        // NutrientContribution. Null or unknown names select 0.
        switch (defaultSubTabName)
        {
            case "InternalConstraintsSum":
                SelectedSubTabIndex = 0;
                break;
            case "InternalConstraintsRatio":
                SelectedSubTabIndex = 1;
                break;
            case "InternalConstraintsCombination":
                // Without integer optimization the combination tab is hidden, so the default falls
                // back to the Sum tab at index 0.
                if (HasIntegerOptimization)
                {
                    SelectedSubTabIndex = 2;
                    break;
                }

                SelectedSubTabIndex = 0;
                break;
            case "InternalConstraintsNutrientContribution":
                SelectedSubTabIndex = 3;
                break;
            default:
                SelectedSubTabIndex = 0;
                break;
        }
    }
    #endregion
}
