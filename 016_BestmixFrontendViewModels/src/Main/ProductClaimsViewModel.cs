/*
 * Shows a product's claims through the shared formula claims view, supplying product-specific user
 * setting keys for the claim view and selection table, the product settings category, and a
 * read-only claims grid.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Attributes;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas;

namespace Bestmix.Frontend.ViewModels.Main;

[UseViewFromAttribute(typeof(FormulaClaimsViewModel<>))]
public class ProductClaimsViewModel : FormulaClaimsViewModel<Product>
{
	public override NorrorelUserSettingKey UserSettings_ClaimView => Domain.NorrorelEnums.UserSettingKey.UserSettingsProduct_ClaimView;
	public override NorrorelUserSettingKey UserSettings_ClaimSelectionTable => Domain.NorrorelEnums.UserSettingKey.UserSettingsProduct_ClaimSelectionTable;

	public override NorrorelUserSettingCategory UserSettingCategory => Domain.NorrorelEnums.BestmixUserSettingCategory.Product;
	public override bool IsClaimsGridReadOnly => true;
}
