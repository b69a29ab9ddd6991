/*
 * Adapts the shared formula external-constraints screen to products as a read-only view:
 * constraint editing and lower/upper limit management are switched off, sensitivities are shown,
 * and prices appear only with the product show-prices permission. The sum, ratio and combination
 * tabs are always visible. Each grid's layout key is resolved through the controller from a user
 * template key.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Attributes;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using DomainObjectFunctionPermissions = Bestmix.Domain.DomainObjectFunctionPermissions;

namespace Bestmix.Frontend.ViewModels.Main.Products;

[UseViewFrom(typeof(FormulaExternalConstraintsViewModel<>))]
public class ProductExternalConstraintsViewModel : FormulaExternalConstraintsViewModel<Product>
{
    #region FUNCTIONS
    protected override bool HasFunctionManageLowerAndUpperLimits => false;
    protected override bool HasFunctionShowPrices => Permissions.HasFunctionPermission(DomainObjectFunctionPermissions.BestmixFunctionPermission.ProductFunction_ShowPrices, false);
    #endregion

    #region CONSTRUCTORS
    public ProductExternalConstraintsViewModel(FormulaEditController controller, FormulaOpenedFrom formulaOpenedFrom, RecipeSwingHelper recipeSwingHelper) : base(controller, formulaOpenedFrom, recipeSwingHelper)
    {

    }
    #endregion

    #region PROPERTIES
    /// <summary>
    /// Each read asks the controller for the key again, and the sum and ratio grids pass different
    /// UserSettingKey values, so each grid gets its own layout key.
    /// </summary>
    public override NorrorelUserSettingKey ExternalConstraintSumGridSettingKey => Controller.GetOrCreateUserTemplateKey(UserSettingKey.Formula_Edit_PercentageExternalSumGrid);
    public override NorrorelUserSettingKey ExternalConstraintRatioGridSettingKey => Controller.GetOrCreateUserTemplateKey(UserSettingKey.Formula_Edit_PercentageExternalRatioGrid);
    protected override bool ShowSensitivities => true;

    protected override bool CanEditConstraints => false;

    public override bool IsSumTabVisible => true;
    public override bool IsRatioTabVisible => true;
    public override bool IsCombinationTabVisible => true;



    #endregion

    /// <summary>
    /// The body is empty, so this view model adds no default-tab selection of its own.
    /// </summary>
    protected override void ActivateDefaultTab()
    {
    }  
}
