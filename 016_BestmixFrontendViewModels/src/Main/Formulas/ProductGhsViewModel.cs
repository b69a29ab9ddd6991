/*
 * Adapts the shared GHS view model to products and reuses its view. Classification is turned off,
 * and the two grids use product-specific settings keys. CreateGhsHeader builds a read-only header
 * showing the physical state and the UFI code.
 */
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.UserSettings.Controls;
using Norrorel.Framework.UserSettings.Data;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.NorrorelEnums;
using
	Bestmix.Frontend.ViewModels.Main.Formulas.Controller;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

[UseViewFrom(typeof(FormulaGhsViewModel<>))]
public class ProductGhsViewModel : FormulaGhsViewModel<Product>
{
	public override bool HasClassifyPermission => false;
	public override IControlUserSetting? ClassificationGridUserSetting => UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Product_Edit_GhsClassificationGrid);
	public override IControlUserSetting? IngredientsGridUserSetting => UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Product_Edit_GhsIngredientsGrid);

	public override INorrorelFormContext CreateGhsHeader()
	{
		NorrorelFormContext<Product> formContext = new NorrorelFormContext<Product>();

		// Both header fields are 150 wide and read-only, so the header only displays values.
		formContext.AddFieldText(BestmixToken.Field_PhysicalState, x => x.GhsPhysicalStateName, (DisplayWidth)150).WithIsReadOnly(true);
		formContext.AddFieldText(BestmixToken.Field_UniqueFormulaIdentifier, x => x.GhsUfiCode, (DisplayWidth)150).WithIsReadOnly(true);
		// Reads Entity on each access, so the header follows whichever product is currently
		// loaded.
		formContext.DynamicEntity = () => Entity;

		return formContext;
	}
}
