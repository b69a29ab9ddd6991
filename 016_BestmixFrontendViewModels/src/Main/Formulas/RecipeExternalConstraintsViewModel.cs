/*
 * Supplies the recipe-specific settings for the external-constraints tab of the shared formula
 * editor base class. It answers the permission checks with recipe function permissions, takes its
 * grid setting keys from the controller, and reads which sub-tabs are shown from the recipe
 * template captured at construction. The view is the one declared for the generic base class, so
 * only these values differ between formula kinds.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Attributes;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using TabKeys = Bestmix.Domain.NorrorelEnums.TabKeys;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    [UseViewFromAttribute(typeof(FormulaExternalConstraintsViewModel<>))]
    public sealed class RecipeExternalConstraintsViewModel : FormulaExternalConstraintsViewModel<Recipe>
    {
        /// <summary>
        /// The recipe template taken from the controller at construction; the tab visibility
        /// properties and ActivateDefaultTab both read their settings from it.
        /// </summary>
        private readonly RecipeTemplate _recipeTemplate;
        protected override bool HasFunctionManageLowerAndUpperLimits => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ManageLowerAndUpperLimits);

        protected override bool HasFunctionShowPrices => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ShowPrices);

        protected override bool HasFunctionOptionRootOptimization =>
            Permissions.HasFunctionPermission(BestmixFunctionPermission.Option_RootOptimization);

        protected override bool HasFunctionColumnRootMinMax =>
            Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ManageRootMinMax);

        public RecipeExternalConstraintsViewModel(
            FormulaEditController controller,
            FormulaOpenedFrom formulaOpenedFrom,
            RecipeSwingHelper recipeSwingHelper
        ) : base(
            controller,
            formulaOpenedFrom,
            recipeSwingHelper
        )
        {
            // A hard cast, so constructing this view model with a controller whose related
            // template is not a RecipeTemplate throws InvalidCastException; a null template passes
            // and only makes the visibility properties return false.
            _recipeTemplate = (RecipeTemplate)controller.FormulaRelatedTemplate;
        }

        public override NorrorelUserSettingKey ExternalConstraintSumGridSettingKey =>
            Controller.GetOrCreateUserTemplateKey(
                UserSettingKey.Formula_Edit_PercentageExternalSumGrid
            );

        public override NorrorelUserSettingKey ExternalConstraintRatioGridSettingKey =>
            Controller.GetOrCreateUserTemplateKey(
                UserSettingKey.Formula_Edit_PercentageExternalRatioGrid
            );

        /// <summary>
        /// Any missing link in the template, settings or sub-tab settings chain makes the
        /// null-conditional yield null, and ?? turns that into a hidden tab.
        /// </summary>
        public override bool IsSumTabVisible =>
            _recipeTemplate?.TemplateSettings?.SubTabSettings?.IsTabVisible(
                TabKeys.FormulaSubTabKey.ExternalConstraintsSum.Name
            ) ?? false;

        public override bool IsRatioTabVisible =>
            _recipeTemplate?.TemplateSettings?.SubTabSettings?.IsTabVisible(
                TabKeys.FormulaSubTabKey.ExternalConstraintsRatio.Name
            ) ?? false;

        public override bool IsCombinationTabVisible =>
            _recipeTemplate?.TemplateSettings?.SubTabSettings.IsTabVisible(
                TabKeys.FormulaSubTabKey.ExternalConstraintsCombination.Name
            ) ?? false;

        protected override void ActivateDefaultTab()
        {
            // Converts the template's default sub-tab name for the external-constraints tab into
            // an index, which assumes the sub-tabs sit in the order sum, ratio, combination. For
            // example, a default of ExternalConstraintsRatio selects index 1.
            switch (_recipeTemplate.TemplateSettings!.SubTabSettings.GetDefaultSubTabName(
                       TabKeys.FormulaTabKey.ExternalConstraints.Name
                   ))
            {
                case nameof(TabKeys.FormulaSubTabKey.ExternalConstraintsSum):
                    SelectedSubTabIndex = 0;
                    break;
                case nameof(TabKeys.FormulaSubTabKey.ExternalConstraintsRatio):
                    SelectedSubTabIndex = 1;
                    break;
                case nameof(TabKeys.FormulaSubTabKey.ExternalConstraintsCombination):
                    SelectedSubTabIndex = 2;
                    break;
                // Any other name, including null, falls back to the sum sub-tab at index 0.
                default:
                    SelectedSubTabIndex = 0;
                    break;
            }
        }
    }
}
