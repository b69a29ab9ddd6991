/*
 * Specializes the generic external-constraints view model for rations. Permission checks use
 * ration-specific function permissions. The grid setting keys depend on whether the ration's
 * composition is absolute or percentage-based. Sub-tab visibility and the default sub-tab are read
 * from the ration template, which the controller supplies at construction.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Attributes;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using TabKeys = Bestmix.Domain.NorrorelEnums.TabKeys;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    [UseViewFrom(typeof(FormulaExternalConstraintsViewModel<>))]
    public sealed class RationExternalConstraintsViewModel:FormulaExternalConstraintsViewModel<Ration>
    {
        private readonly RationTemplate _rationTemplate;
        protected override bool HasFunctionManageLowerAndUpperLimits
        {
            get { return Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_ManageLowerAndUpperLimits); }
        }

        protected override bool HasFunctionShowPrices
        {
            get { return Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_ShowPrices); }
        }

        public RationExternalConstraintsViewModel(FormulaEditController controller, FormulaOpenedFrom formulaOpenedFrom) : base(controller, formulaOpenedFrom)
        {
            // A null template stays null through this cast, but any other non-RationTemplate type
            // throws here.
            _rationTemplate = (RationTemplate)controller.FormulaRelatedTemplate;
        }

        public override NorrorelUserSettingKey ExternalConstraintSumGridSettingKey
        {
            // Absolute compositions get a ration-only key, while percentage compositions share the
            // general formula key, so their saved grid layouts are kept apart.
            get { return Entity.HasAbsoluteComposition ? Controller.GetOrCreateUserTemplateKey(UserSettingKey.Ration_Edit_AbsoluteExternalSumGrid) : Controller.GetOrCreateUserTemplateKey(UserSettingKey.Formula_Edit_PercentageExternalSumGrid); }
        }

        public override NorrorelUserSettingKey ExternalConstraintRatioGridSettingKey
        {
            get { return Entity.HasAbsoluteComposition ? Controller.GetOrCreateUserTemplateKey(UserSettingKey.Ration_Edit_AbsoluteExternalRatioGrid) : Controller.GetOrCreateUserTemplateKey(UserSettingKey.Formula_Edit_PercentageExternalRatioGrid); }
        }

        public override bool IsSumTabVisible
        {
            // Comparing with true turns a null anywhere in the chain into false, so a missing
            // template or settings hides the tab.
            get { return _rationTemplate?.TemplateSettings?.SubTabSettings?.IsTabVisible(TabKeys.FormulaSubTabKey.ExternalConstraintsSum.Name)==true; }
        }
        public override bool IsRatioTabVisible
        {
            get { return _rationTemplate?.TemplateSettings?.SubTabSettings?.IsTabVisible(TabKeys.FormulaSubTabKey.ExternalConstraintsRatio.Name) == true; }
        }
        public override bool IsCombinationTabVisible
        {
            get { return _rationTemplate?.TemplateSettings?.SubTabSettings?.IsTabVisible(TabKeys.FormulaSubTabKey.ExternalConstraintsCombination.Name) == true; }
        }

        protected override void ActivateDefaultTab()
        {
            // Maps the configured default sub-tab name to its index: Sum is 0, Ratio is 1 and
            // Combination is 2.
            switch (_rationTemplate.TemplateSettings.SubTabSettings.GetDefaultSubTabName(TabKeys.FormulaTabKey.ExternalConstraints.Name))
            {
                case "ExternalConstraintsSum":
                    SelectedSubTabIndex = 0;
                    break;
                case "ExternalConstraintsRatio":
                    SelectedSubTabIndex = 1;
                    break;
                case "ExternalConstraintsCombination":
                    SelectedSubTabIndex = 2;
                    break;
                // An unrecognised or null name falls back to the Sum tab; a switch on a null
                // string reaches this default branch.
                default:
                    SelectedSubTabIndex = 0;
                    break;
            }
        }
    }
}
