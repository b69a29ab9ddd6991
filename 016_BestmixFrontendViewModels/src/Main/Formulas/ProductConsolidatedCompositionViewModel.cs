/*
 * Adapts the shared consolidated composition view model to products and reuses its view. Only the
 * show-prices option depends on a permission, the product show-prices function. Limit management,
 * editing, root optimization and the root min/max column are all switched off. The grid layout key
 * is the formula percentage consolidated grid key, resolved through the controller.
 */
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using System.Collections.Generic;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;


namespace Bestmix.Frontend.ViewModels.Main.Formulas;

[UseViewFrom(typeof(FormulaConsolidatedCompositionViewModel<>))]
public class ProductConsolidatedCompositionViewModel : FormulaConsolidatedCompositionViewModel<Product>
{
	public ProductConsolidatedCompositionViewModel(FormulaEditController controller, List<NorrorelGridTemplateSetting> consolidatedCompositionGridTemplateSettings, FormulaOpenedFrom formulaOpenedFrom) : base(controller,null, consolidatedCompositionGridTemplateSettings, formulaOpenedFrom)
	{
	}

	protected override bool HasFunctionShowPrices => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_ShowPrices);
	public override Norrorel.Framework.NorrorelEnums.NorrorelUserSettingKey ConsolidatedGridSettingKey => Controller.GetOrCreateUserTemplateKey(UserSettingKey.Formula_Edit_PercentageConsolidatedCompositionGrid);
	protected override bool HasFunctionManageLowerAndUpperLimits => false;
	protected override bool IsConsolidatedCompositionEditable => false;
	protected override bool HasFunctionOptionRootOptimization => false;
	protected override bool HasFunctionColumnRootMinMax => false;
}
