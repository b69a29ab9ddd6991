/*
 * Specialises the consolidated internal constraints view model for rations, with a sum sub-tab and
 * a ratio sub-tab. The constructor reads the ration template from the controller, and sub-tab
 * visibility and the default sub-tab both come from that template's sub-tab settings. The grid
 * settings keys change with the ration's composition type, and the limit and price functions use
 * ration permissions.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Attributes;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.TabKeys;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

[UseViewFrom(typeof(FormulaConsolidatedInternalConstraintsViewModel<>))]
public sealed class RationConsolidatedInternalConstraintsViewModel : FormulaConsolidatedInternalConstraintsViewModel<Ration>
{
    private readonly RationTemplate _rationTemplate;

    public RationConsolidatedInternalConstraintsViewModel(
        FormulaEditController controller,
        FormulaOpenedFrom formulaOpenedFrom)
        : base(controller, formulaOpenedFrom)
    {
        // The controller's FormulaRelatedTemplate must be a RationTemplate, otherwise the cast
        // throws. A null template is stored as null.
        _rationTemplate = (RationTemplate)controller.FormulaRelatedTemplate!;
    }

    #region Properties

    /// <summary>
    /// Absolute compositions use a ration-specific key, while percentage compositions fall back to
    /// the general formula key. RatioGridSettingKey below follows the same rule.
    /// </summary>
    public override NorrorelUserSettingKey SumGridSettingKey =>
        Entity.HasAbsoluteComposition
            ? Controller.GetOrCreateUserTemplateKey(
                UserSettingKey.Ration_Edit_AbsoluteInternalConstraintSumCompositionGrid)
            : Controller.GetOrCreateUserTemplateKey(
                UserSettingKey.Formula_Edit_PercentageInternalConstraintSumCompositionGrid);

    public override NorrorelUserSettingKey RatioGridSettingKey =>
        Entity.HasAbsoluteComposition
            ? Controller.GetOrCreateUserTemplateKey(
                UserSettingKey.Ration_Edit_AbsoluteInternalConstraintRatioCompositionGrid)
            : Controller.GetOrCreateUserTemplateKey(
                UserSettingKey.Formula_Edit_PercentageInternalConstraintRatioCompositionGrid);

    /// <summary>
    /// If the template, its settings or its sub-tab settings are null, the tab is hidden rather
    /// than throwing an error.
    /// </summary>
    public override bool IsSumTabVisible => _rationTemplate?.TemplateSettings?.SubTabSettings
        ?.IsTabVisible(FormulaSubTabKey.ConsolidatedInternalConstraintsSum.Name) ?? false;

    public override bool IsRatioTabVisible => _rationTemplate?.TemplateSettings?.SubTabSettings
        ?.IsTabVisible(FormulaSubTabKey.ConsolidatedInternalConstraintsRatio.Name) ?? false;

    #endregion

    #region Function permissions

    protected override bool HasFunctionManageLowerAndUpperLimits =>
        Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_ManageLowerAndUpperLimits);

    protected override bool HasFunctionShowPrices =>
        Permissions.HasFunctionPermission(
            BestmixFunctionPermission.RationFunction_ShowPrices);

    #endregion

    #region Methods

    protected override void ActivateDefaultTab()
    {
        // Unlike the visibility properties, this has no null checks, so it needs the template, its
        // TemplateSettings and its SubTabSettings all to be set.
        var tabKey =
            _rationTemplate.TemplateSettings.SubTabSettings.GetDefaultSubTabName(FormulaTabKey
                .ConsolidatedInternalConstraints.Name);
        // Maps the default sub-tab name to an index: sum gives 0 and ratio gives 1. Any other
        // name, null included, falls back to 0, the sum tab.
        switch (tabKey)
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

    #endregion
}
