/*
 * Presents a product's consolidated internal constraints through the generic formula constraints
 * view. The sum and ratio tabs are both visible, and the constraints cannot be edited. Grid
 * layouts use user template keys that the controller derives from the shared formula-edit setting
 * keys. Price display follows the product show-prices permission.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Main.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;

namespace Bestmix.Frontend.ViewModels.Main.Products
{
    [UseViewFrom(typeof(FormulaConsolidatedInternalConstraintsViewModel<>))]
    public class ProductConsolidatedInternalConstraintsViewModel : FormulaConsolidatedInternalConstraintsViewModel<Product>
    {
        public ProductConsolidatedInternalConstraintsViewModel(FormulaEditController controller, FormulaOpenedFrom formulaOpenedFrom) : base(controller, formulaOpenedFrom)
        {

        }

        //Properties
        public override NorrorelUserSettingKey SumGridSettingKey => Controller.GetOrCreateUserTemplateKey(UserSettingKey.Formula_Edit_PercentageInternalConstraintSumCompositionGrid);
        public override NorrorelUserSettingKey RatioGridSettingKey => Controller.GetOrCreateUserTemplateKey(UserSettingKey.Formula_Edit_PercentageInternalConstraintRatioCompositionGrid);
        public override bool IsSumTabVisible => true;
        public override bool IsRatioTabVisible => true;
        /// <summary>
        /// Overridden with an empty body, so calling it selects no tab.
        /// </summary>
        protected override void ActivateDefaultTab()
        {
        }
        /// <summary>
        /// Constraints are shown read-only for products.
        /// </summary>
        public override bool CanEditConstraints => false;
        protected override bool HasFunctionShowPrices => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_ShowPrices);
    }
}
