/*
 * Produces the readable summary line for each recipe audit record and builds the audit trail's
 * filter form, its sub-tab visibility and its general information grid. A record's description is
 * chosen from its change type; for other change types it comes from counting which areas of the
 * recipe change record are non-empty. The filter form is bound to the shared Filters object, and
 * every edit handler writes its value into Filters and then calls ApplyFilters.
 * SetSubTabsVisibility combines permission, row count and view selection for each tab and then
 * selects the first visible tab in a fixed order.
 */
using Bestmix.Domain.Dtos.AuditTrail.Records;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Dtos.AuditTrail;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Interfaces;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.Dtos.AuditTrail.Records.Recipe;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public partial class RecipeAuditTrailViewModel : DialogViewModelBase, ICanConfirm, IAuditTrailViewModel
{
	/// <summary>
	/// Both copy change types share the copied-recipe label and CreatedAsNew gets the created
	/// label; every other change type falls through to the per-area summary. The user name is
	/// resolved once here and passed on.
	/// </summary>
	private NorrorelTranslateToken GetHistoryDescription(IAuditRecord auditRecord)
	{
		var userName = GetUserName(auditRecord);

		if (auditRecord.ChangeType == AuditRecordChangeType.ModifiedByCopy || auditRecord.ChangeType == AuditRecordChangeType.CreatedAsCopy)
		{
			return BestmixToken.UiLabel_AuditTrailUserCopiedRecipe.WithParams(userName);
		}

		if (auditRecord.ChangeType == AuditRecordChangeType.CreatedAsNew)
		{
			return BestmixToken.UiLabel_AuditTrailUserCreatedRecipe.WithParams(userName);
		}

		return GetChangesHistoryDescription(auditRecord, userName);
	}

	/// <summary>
	/// Only records whose Changes is an AuditRecipeChanges get a summary; any other Changes value
	/// yields an empty token. Each non-empty change collection adds the lowercased translated name
	/// of its area, in the fixed order below. That order matters because the more-than-two label
	/// receives only the first collected area.
	/// </summary>
	private NorrorelTranslateToken GetChangesHistoryDescription(IAuditRecord auditRecord, string userName)
	{
		if (auditRecord.Changes is AuditRecipeChanges recipeChanges)
		{
			var affectedAreas = new List<string>();

			if (recipeChanges.GeneralInformationChanges.Count != 0)
			{
				// General information takes its name from a plain UI label, while every later area
				// uses the DisplayToken of its AuditTrailRecipeSubTabs entry.
				affectedAreas.Add(BestmixToken.UiLabel_GeneralInformation.TokenTranslatedValue.ToLower());
			}

			if (recipeChanges.MaterialConstraintChanges.Count != 0)
			{
				affectedAreas.Add(AuditTrailRecipeSubTabs.MaterialConstraints.DisplayToken.TokenTranslatedValue.ToLower());
			}

			if (recipeChanges.MainMaterialConstraintChanges.Count != 0)
			{
				affectedAreas.Add(AuditTrailRecipeSubTabs.MainMaterialConstraints.DisplayToken.TokenTranslatedValue.ToLower());
			}

			if (recipeChanges.ConsolidatedMaterialConstraintChanges.Count != 0)
			{
				affectedAreas.Add(AuditTrailRecipeSubTabs.ConsolidatedMaterialConstraints.DisplayToken.TokenTranslatedValue.ToLower());
			}

			if (recipeChanges.ExternalMaterialConstraintChanges.Count != 0)
			{
				affectedAreas.Add(AuditTrailRecipeSubTabs.ExtraMaterialConstraints.DisplayToken.TokenTranslatedValue.ToLower());
			}

			if (recipeChanges.AnalysisValueChanges.Count != 0)
			{
				affectedAreas.Add(AuditTrailRecipeSubTabs.Analysis.DisplayToken.TokenTranslatedValue.ToLower());
			}

			if (recipeChanges.NutrientConstraintChanges.Count != 0)
			{
				affectedAreas.Add(AuditTrailRecipeSubTabs.NutrientConstraints.DisplayToken.TokenTranslatedValue.ToLower());
			}

			if (recipeChanges.ParameterChanges.Count != 0)
			{
				affectedAreas.Add(AuditTrailRecipeSubTabs.Parameters.DisplayToken.TokenTranslatedValue.ToLower());
			}

			if (recipeChanges.ParameterSettingsChanges.Count != 0)
			{
				affectedAreas.Add(AuditTrailRecipeSubTabs.ParameterSettings.DisplayToken.TokenTranslatedValue.ToLower());
			}

			if (recipeChanges.SwingDeviationChanges.Count != 0)
			{
				affectedAreas.Add(AuditTrailRecipeSubTabs.Swing.DisplayToken.TokenTranslatedValue.ToLower());
			}

			if (recipeChanges.AllergenChanges.Count != 0)
			{
				affectedAreas.Add(AuditTrailRecipeSubTabs.Allergens.DisplayToken.TokenTranslatedValue.ToLower());
			}

			if (recipeChanges.DeclarationChanges.Count != 0)
			{
				affectedAreas.Add(AuditTrailRecipeSubTabs.RecipeDeclaration.DisplayToken.TokenTranslatedValue.ToLower());
			}

			if (recipeChanges.ListIngredientsSettingsChanges.Count != 0)
			{
				affectedAreas.Add(AuditTrailRecipeSubTabs.ListOfIngredients.DisplayToken.TokenTranslatedValue.ToLower());
			}

			if (recipeChanges.ProductionPropertyChanges.Count != 0)
			{
				affectedAreas.Add(AuditTrailRecipeSubTabs.ProductionParameters.DisplayToken.TokenTranslatedValue.ToLower());
			}

			if (recipeChanges.CompositionChanges.Any())
			{
				affectedAreas.Add(AuditTrailRecipeSubTabs.Composition.DisplayToken.TokenTranslatedValue.ToLower());
			}

			if (recipeChanges.ClaimChanges.Count != 0)
			{
				affectedAreas.Add(AuditTrailRecipeSubTabs.Claims.DisplayToken.TokenTranslatedValue.ToLower());
			}

			// The number of collected areas picks the token. For example, changes to general
			// information and parameters give count 2 and the two-changes label with both names.
			// Five changed areas give the more-than-two label with only the general information
			// name. A count of 0 reaches the default case and returns an empty token.
			var count = affectedAreas.Count;
			if (count <= 2)
			{
				switch (count)
				{
					case 1:
						return BestmixToken.UILabel_AuditTrailOneChange.WithParams(userName, affectedAreas[0]);

					case 2:
						return BestmixToken.UILabel_AuditTrailTwoChanges.WithParams(userName, affectedAreas[0], affectedAreas[1]);

					default:
						return NorrorelTranslateToken.Empty;
				}
			}

			return BestmixToken.UILabel_AuditTrailMoreThanTwoChanges.WithParams(userName, affectedAreas[0]);
		}

		// Fallback if changes are not of recipe type
		return NorrorelTranslateToken.Empty;
	}

	/// <summary>
	/// The code is looked up in the cached ListUser list and the first match wins. If no cached
	/// user matches, or the match has a null Name, the raw user code is shown instead.
	/// </summary>
	private string GetUserName(IAuditRecord auditRecord)
	{
		return ApiClient.ListObjectCache.Get<ListUser>().FirstOrDefault(x => x.Code == auditRecord.UserCode)?.Name ?? auditRecord.UserCode;
	}

	/// <summary>
	/// Fields are added in display order: the date range and view selection first, then user,
	/// optional dimension and search. The dimension lookup is added only when UseDimensions is set,
	/// so OnDimensionChanged never fires otherwise.
	/// </summary>
	private NorrorelFormContext<AuditTrailFilters> CreateFilterFormContext()
	{
		var formContext = new NorrorelFormContext<AuditTrailFilters>();

		// First row of filters
		formContext.AddFieldDateTime(BestmixToken.Field_From, e => e.FromLocalTime, (DisplayWidth)300, false, onFieldUserEdited: OnFromChanged);
		formContext.AddFieldDateTime(BestmixToken.Field_Till, e => e.TillLocalTime, (DisplayWidth)300, false, onFieldUserEdited: OnTillChanged);

		// The view choices come from Filters.RecipeSubtabs. The `as` cast stores null when the
		// value is not a List<object>, and SetSubTabsVisibility checks the selection with
		// IsNullOrEmpty before calling Contains.
		formContext.AddFieldTokenCheckedComboBox(BestmixToken.Field_View, e => e.ViewSelection, (DisplayWidth)600, () => Filters.RecipeSubtabs, arg =>
		{
			Filters.ViewSelection = arg as List<object>;
			ApplyFilters();
			return Task.FromResult(true);
		});

		// Second row of filters
		formContext.AddFieldLookupedit(BestmixToken.Field_User, e => e.User, CreateUsersGridContext(), (DisplayWidth)300, OnUserChanged);

		if (_applicationSettings.UseDimensions)
		{
			formContext.AddFieldLookupedit(BestmixToken.Field_Dimension, e => e.Dimension, CreateDimensionsGridContext(), (DisplayWidth)300, OnDimensionChanged);
		}

		// Each edited search string replaces Filters.Search and reapplies the filters.
		formContext.AddFieldText(NorrorelTranslateToken.UILabel_Search, e => e.Search, (DisplayWidth)300, OnSearchStringEdited).WithLostFocusOnEnter(true);

		// The entity is assigned after all fields are added, binding the form to the same Filters
		// instance that the edit handlers change.
		formContext.Entity = Filters;

		return formContext;
	}

	private Task OnSearchStringEdited(string searchString)
	{
		Filters.Search = searchString;
		ApplyFilters();
		return Task.CompletedTask;
	}

	/// <summary>
	/// The nullable value is stored as given, so clearing the field stores null as the lower bound.
	/// </summary>
	private Task OnFromChanged(DateTime? fromLocalTime)
	{
		Filters.FromLocalTime = fromLocalTime;
		ApplyFilters();
		return Task.CompletedTask;
	}

	/// <summary>
	/// Same as the lower bound: a cleared field stores null as the upper bound.
	/// </summary>
	private Task OnTillChanged(DateTime? tillLocalTime)
	{
		Filters.TillLocalTime = tillLocalTime;
		ApplyFilters();
		return Task.CompletedTask;
	}

	/// <summary>
	/// Clearing the lookup passes null, which removes the user filter.
	/// </summary>
	// The user and dimension filters list the cached list objects.
	private NorrorelGridContext<ListUser> CreateUsersGridContext()
	{
		var ctx = CommonGridContexts.CreateLookupContextWithoutAuditFields<ListUser>();
		ctx.Items = ApiClient.ListObjectCache.Get<ListUser>();
		return ctx;
	}

	private NorrorelGridContext<ListDimension> CreateDimensionsGridContext()
	{
		var ctx = CommonGridContexts.CreateLookupContextWithoutAuditFields<ListDimension>();
		ctx.Items = ApiClient.ListObjectCache.Get<ListDimension>();
		return ctx;
	}

	/// <summary>
	/// Only the Id is kept in Filters; the selected ListUser object itself is not stored.
	/// </summary>
	private Task OnUserChanged(ListUser user)
	{
		Filters.UserId = user?.Id;
		ApplyFilters();
		return Task.CompletedTask;
	}

	/// <summary>
	/// A cleared lookup stores a null DimensionId, in the same way as the user filter.
	/// </summary>
	private Task OnDimensionChanged(ListDimension dimension)
	{
		Filters.DimensionId = dimension?.Id;
		ApplyFilters();
		return Task.CompletedTask;
	}

	/// <summary>
	/// Each navigation flag requires three things: the tab's permission, at least one row, and a
	/// view selection that is null, empty or contains that tab. General information has no
	/// permission check. Both material constraints and analysis use the composition permission.
	/// Parameters and parameter settings share one permission, as do declaration and ingredient
	/// list. The selected tab is recomputed at the end from these flags, so the flags must be set
	/// first.
	/// </summary>
	private void SetSubTabsVisibility()
	{
		ShowGeneralInformationNavigation = GeneralInformationRows.Count != 0
			&& (Filters.ViewSelection.IsNullOrEmpty() || Filters.ViewSelection.Contains(AuditTrailRecipeSubTabs.General));

		ShowMaterialConstraintsNavigation = HasCompositionPermission
			&& MaterialConstraintsRows.Count != 0
			&& (Filters.ViewSelection.IsNullOrEmpty() || Filters.ViewSelection.Contains(AuditTrailRecipeSubTabs.MaterialConstraints));

		ShowMainMaterialConstraintsNavigation = HasCompositionPermission
			&& MainMaterialConstraintsRows.Count != 0
			&& (Filters.ViewSelection.IsNullOrEmpty() || Filters.ViewSelection.Contains(AuditTrailRecipeSubTabs.MainMaterialConstraints));

		ShowConsolidatedMaterialConstraintsNavigation = HasConsolidatedCompositionPermission
			&& ConsolidatedMaterialConstraintsRows.Count != 0
			&& (Filters.ViewSelection.IsNullOrEmpty() || Filters.ViewSelection.Contains(AuditTrailRecipeSubTabs.ConsolidatedMaterialConstraints));

		ShowExtraMaterialConstraintsNavigation = HasExternalConstraintsPermission
			&& ExtraMaterialConstraintsRows.Count != 0
			&& (Filters.ViewSelection.IsNullOrEmpty() || Filters.ViewSelection.Contains(AuditTrailRecipeSubTabs.ExtraMaterialConstraints));

		ShowAnalysisNavigation = HasCompositionPermission && AnalysisRows.Count != 0
			&& (Filters.ViewSelection.IsNullOrEmpty() || Filters.ViewSelection.Contains(AuditTrailRecipeSubTabs.Analysis));

		ShowNutrientConstraintsNavigation = HasCompositionPermission
			&& NutrientConstraintsRows.Count != 0
			&& (Filters.ViewSelection.IsNullOrEmpty() || Filters.ViewSelection.Contains(AuditTrailRecipeSubTabs.NutrientConstraints));

		ShowParametersNavigation = HasParametersPermission && ParametersRows.Count != 0
			&& (Filters.ViewSelection.IsNullOrEmpty() || Filters.ViewSelection.Contains(AuditTrailRecipeSubTabs.Parameters));

		ShowParameterSettingsNavigation = HasParametersPermission && ParameterSettingsRows.Count != 0
			&& (Filters.ViewSelection.IsNullOrEmpty() || Filters.ViewSelection.Contains(AuditTrailRecipeSubTabs.ParameterSettings));

		ShowSwingNavigation = HasSwingPermission && SwingRows.Count != 0
			&& (Filters.ViewSelection.IsNullOrEmpty() || Filters.ViewSelection.Contains(AuditTrailRecipeSubTabs.Swing));

		ShowRecipeDeclarationNavigation = HasRecipeDeclarationPermission && RecipeDeclarationRows.Count != 0
			&& (Filters.ViewSelection.IsNullOrEmpty() || Filters.ViewSelection.Contains(AuditTrailRecipeSubTabs.RecipeDeclaration));

		ShowListOfIngredientsNavigation = HasRecipeDeclarationPermission && ListOfIngredientsRows.Count != 0
			&& (Filters.ViewSelection.IsNullOrEmpty() || Filters.ViewSelection.Contains(AuditTrailRecipeSubTabs.ListOfIngredients));

		ShowProductionParametersNavigation = HasProductionParametersPermission && ProductionParametersRows.Count != 0
			&& (Filters.ViewSelection.IsNullOrEmpty() || Filters.ViewSelection.Contains(AuditTrailRecipeSubTabs.ProductionParameters));

		ShowAllergenNavigation = HasAllergensFunctionPermission && AllergenRows.Count != 0
			&& (Filters.ViewSelection.IsNullOrEmpty() || Filters.ViewSelection.Contains(AuditTrailRecipeSubTabs.Allergens));

		ShowClaimsNavigation = HasClaimsFunctionPermission && ClaimRows.Count != 0
			&& (Filters.ViewSelection.IsNullOrEmpty() || Filters.ViewSelection.Contains(AuditTrailRecipeSubTabs.Claims));

		ShowCompositionNavigation = HasCompositionPermission && CompositionRows.Count != 0
			&& (Filters.ViewSelection.IsNullOrEmpty() || Filters.ViewSelection.Contains(AuditTrailRecipeSubTabs.Composition));

		// The first visible tab in this fixed order becomes selected: general information 0,
		// parameters 1, parameter settings 2, composition 3, the four constraint tabs 4 to 7,
		// swing 8, analysis 9, nutrient constraints 10, allergens 11, declaration 12, ingredient
		// list 13, production parameters 14, claims 15. When none is visible the index is 16. For
		// example, if only swing and allergens are visible, swing wins with 8. This order differs
		// from the order used in the description summary.
		SelectedSubTab = ShowGeneralInformationNavigation
			? 0
			: ShowParametersNavigation
				? 1
				: ShowParameterSettingsNavigation
					? 2
					: ShowCompositionNavigation
						? 3
						: ShowMaterialConstraintsNavigation
							? 4
							: ShowMainMaterialConstraintsNavigation
								? 5
								: ShowConsolidatedMaterialConstraintsNavigation
									? 6
									: ShowExtraMaterialConstraintsNavigation
										? 7
										: ShowSwingNavigation
											? 8
											: ShowAnalysisNavigation
												? 9
												: ShowNutrientConstraintsNavigation
													? 10
													: ShowAllergenNavigation
														? 11
														: ShowRecipeDeclarationNavigation
															? 12
															: ShowListOfIngredientsNavigation
																? 13
																: ShowProductionParametersNavigation
																	? 14
																	: ShowClaimsNavigation
																		? 15
																		: 16;
	}

	/// <summary>
	/// The sub recipe and version columns appear only when their application settings are on. The
	/// extended description column is added but starts hidden.
	/// </summary>
	private void SetDetailViewGeneralInformationGridContext()
	{
		var grid = new NorrorelGridContext<AuditTrailGeneralInformationHistoryGridDataRow>();

		if (_applicationSettings.RecipeAuditTrailIncludeSubRecipes)
		{
			grid.AddFieldLabel(BestmixToken.Field_SubRecipe, x => x.SubRecipe);
		}

		grid.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
		grid.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
		grid.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);
		grid.AddFieldLabel(BestmixToken.Field_Site, x => x.Site);
		grid.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer);
		if (_applicationSettings.UseRecipeVersions)
		{
			grid.AddFieldLabel(NorrorelTranslateToken.Field_Version, x => x.Version);
		}
		grid.AddFieldLabel(BestmixToken.Field_Field, x => x.Field);
		// The old and new value columns are keyed by name, and each row's DataType decides how its
		// value is displayed.
		grid.AddFieldVariableType("OldValue", NorrorelTranslateToken.Field_OldValue, x => x.VisualOldValue, x => x.DataType).WithUseMultiLanguageTextLabel(true);
		grid.AddFieldVariableType("NewValue", NorrorelTranslateToken.Field_NewValue, x => x.VisualNewValue, x => x.DataType).WithUseMultiLanguageTextLabel(true);

		// DynamicItems is a delegate, so the grid reads the current GeneralInformationRows each
		// time it is invoked rather than a copy taken here.
		grid.DynamicItems = () => GeneralInformationRows;
		// Column layout and other user settings are stored under a key specific to this grid.
		grid.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Recipe_AuditTrail_GeneralInformationGrid);
		DetailViewGeneralInformationGridContext = grid;
	}
}
