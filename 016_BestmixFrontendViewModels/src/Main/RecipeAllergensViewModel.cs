/*
 * Shows a recipe's allergens through the shared formula allergen view, supplying recipe-specific
 * user setting keys for the allergen view and selection table and the recipe settings category.
 * Unlike the product variant, the allergens grid here is editable.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Attributes;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas;

namespace Bestmix.Frontend.ViewModels.Main;

[UseViewFromAttribute(typeof(FormulaAllergensViewModel<>))]
public class RecipeAllergensViewModel : FormulaAllergensViewModel<Recipe>
{
	#region Overrides

	public override NorrorelUserSettingKey UserSettingsAllergenView => Domain.NorrorelEnums.UserSettingKey.UserSettingsRecipe_AllergenView;
	public override NorrorelUserSettingKey UserSettingsAllergenSelectionTable => Domain.NorrorelEnums.UserSettingKey.UserSettingsRecipe_AllergenSelectionTable;

	protected override NorrorelUserSettingCategory UserSettingCategory => Domain.NorrorelEnums.BestmixUserSettingCategory.Recipe;
	protected override bool IsAllergensGridReadOnly => false;

	#endregion
}
