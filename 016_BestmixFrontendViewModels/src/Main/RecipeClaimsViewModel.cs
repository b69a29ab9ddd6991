/*
 * Shows a recipe's claims through the shared formula claims view, supplying recipe-specific user
 * setting keys and the recipe settings category. The claims grid stays editable, unlike the
 * read-only product variant.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Attributes;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas;

namespace Bestmix.Frontend.ViewModels.Main;

[UseViewFromAttribute(typeof(FormulaClaimsViewModel<>))]
public class RecipeClaimsViewModel : FormulaClaimsViewModel<Recipe>
{
	#region Overrides
	public override NorrorelUserSettingKey UserSettings_ClaimView => Domain.NorrorelEnums.UserSettingKey.UserSettingsRecipe_ClaimView;
	public override NorrorelUserSettingKey UserSettings_ClaimSelectionTable => Domain.NorrorelEnums.UserSettingKey.UserSettingsRecipe_ClaimSelectionTable;

	public override NorrorelUserSettingCategory UserSettingCategory => Domain.NorrorelEnums.BestmixUserSettingCategory.Recipe;
	public override bool IsClaimsGridReadOnly => false;
	#endregion
}
