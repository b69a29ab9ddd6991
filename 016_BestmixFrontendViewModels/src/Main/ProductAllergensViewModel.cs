/*
 * Shows a product's allergens through the shared formula allergen view, read-only, with
 * product-specific user setting keys and category. Before the base initialization, and again after
 * each entity refresh, it runs a shared function that computes the allergen display values for
 * every allergen value on the product, so the grid shows up-to-date values.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Frontend.ViewModels.Main.Formulas;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main;

[UseViewFromAttribute(typeof(FormulaAllergensViewModel<>))]
public class ProductAllergensViewModel : FormulaAllergensViewModel<Product>
{
	#region Overrides

	public override NorrorelUserSettingKey UserSettingsAllergenView => Domain.NorrorelEnums.UserSettingKey.UserSettingsProduct_AllergenView;
	public override NorrorelUserSettingKey UserSettingsAllergenSelectionTable => Domain.NorrorelEnums.UserSettingKey.UserSettingsProduct_AllergenSelectionTable;

	protected override NorrorelUserSettingCategory UserSettingCategory => Domain.NorrorelEnums.BestmixUserSettingCategory.Product;
	protected override bool IsAllergensGridReadOnly => true;

	public override async Task OnInitialized()
	{
		// Runs before base.OnInitialized so the display values are already computed when the base
		// view model sets itself up.
		await CalculateDisplayValues();
		await base.OnInitialized();
	}

	protected override async Task OnAfterEntityRefresh()
	{
		await CalculateDisplayValues();
	}

	#endregion

	private async Task CalculateDisplayValues()
	{
		// The argument lists the allergen id of each allergen value currently on the entity.
		await ExecuteSharedFunction<Product>(SharedFunction.CalculateAllergenDisplayValues, Entity, new FunctionArgument().WithIntList(Entity.AllergenValues.Select(x => x.AllergenId)));
	}

}
