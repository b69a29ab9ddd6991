/*
 * Product version of the shared formula internal-constraints screen, shown read-only: constraints
 * cannot be edited, and prices appear only with the product show-prices permission. The
 * constructor requires the controller's related template to be a product master template and keeps
 * it in a field. The sum, ratio and nutrient-contribution tabs are always visible, and the
 * combination tab only with integer optimization. Every grid's layout key is resolved through the
 * controller.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Attributes;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Main.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using DomainObjectFunctionPermissions = Bestmix.Domain.DomainObjectFunctionPermissions;

namespace Bestmix.Frontend.ViewModels.Main.Products;

[UseViewFrom(typeof(FormulaInternalConstraintsViewModel<>))]
public sealed class ProductInternalConstraintsViewModel : FormulaInternalConstraintsViewModel<Product>
{
    #region CONSTRUCTORS
    public ProductInternalConstraintsViewModel(FormulaEditController controller, FormulaOpenedFrom formulaOpenedFrom) : base(controller, formulaOpenedFrom)
    {
        // This is a direct cast, so a template that is not a ProductMasterTemplate makes
        // construction fail with InvalidCastException, while a null template is stored as null.
        _productMasterTemplate = (ProductMasterTemplate)controller.FormulaRelatedTemplate;

    }

   
    #endregion

    #region PROPERTIES
    protected override bool HasFunctionShowPrices => Permissions.HasFunctionPermission(DomainObjectFunctionPermissions.BestmixFunctionPermission.ProductFunction_ShowPrices, false);
   
    public override bool CanEditConstraints => false;

    public override NorrorelUserSettingKey SumGridSettingKey => Controller.GetOrCreateUserTemplateKey(UserSettingKey.Formula_Edit_PercentageInternalConstraintMainSumCompositionGrid);
    public override NorrorelUserSettingKey RatioGridSettingKey => Controller.GetOrCreateUserTemplateKey(UserSettingKey.Formula_Edit_PercentageInternalConstraintMainRatioCompositionGrid);
    public override NorrorelUserSettingKey MainCombGridSettingKey => Controller.GetOrCreateUserTemplateKey(UserSettingKey.Formula_Edit_PercentageIcMainCombCompositionGrid);
    public override NorrorelUserSettingKey NutrientContributionGridSettingKey => Controller.GetOrCreateUserTemplateKey(UserSettingKey.Formula_Edit_PercentageInternalConstraintMainNutrientContributionCompositionGrid);
    public override bool IsSumTabVisible => true;
    public override bool IsRatioTabVisible => true;
    /// <summary>
    /// Unlike the other three tabs, this one depends on HasIntegerOptimization, so the combination
    /// grid appears only when that flag is true.
    /// </summary>
    public override bool IsCombinationTabVisible => HasIntegerOptimization;
    public override bool IsNutrientContributionTabVisible => true;
    private readonly ProductMasterTemplate _productMasterTemplate;
    #endregion

    /// <summary>
    /// The body is empty, so no default tab is selected here.
    /// </summary>
    protected override void ActivateDefaultTab()
    {
    }
}
