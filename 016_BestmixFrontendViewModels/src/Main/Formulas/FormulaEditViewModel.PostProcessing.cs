/*
 * Runs the checks and server calls that must pass before a recipe in the formula edit screen can
 * be post-processed, and shows the post-processing wizard. PreparePostProcessing calls
 * ExecutePostProcessingChecks and then DoPostProcessingProductMasterCheck, and stops at the first
 * one that returns false. After that it refreshes swing constraints and cleans declaration data.
 * Every false return from these checks is preceded by a message box, so a caller only has to stop.
 * ShowPostProcessingWizard builds one SharedCreateProducts object that its three wizard pages
 * share, and refreshes the active product master and dependent views only when the wizard is
 * completed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.WizardEx;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Tracking;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Wizard.CreateProducts;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
	public abstract partial class FormulaEditViewModel<TFormula> : EditViewModelBase<TFormula>,
														   ISharedFormula,
														   IFormulaCompositionViewModelConductor<TFormula>,
														   IFormulaEditViewModel,
														   IHandle<Bestmix.Frontend.ViewModels.Helpers.RecipeSwingHelper.SwingUseConstraintsChanged>
														   where TFormula : Formula
	{
		protected async Task<bool> PreparePostProcessing(Recipe recipe, bool isMultipleSitesPostProcessing)
		{
			// Both checks run in post-processing mode (isPostProcessing true), so their messages
			// use the post-processing wording.
			if (!await ExecutePostProcessingChecks(recipe, true, isMultipleSitesPostProcessing)) return false;
			if (!await DoPostProcessingProductMasterCheck(recipe, true, isMultipleSitesPostProcessing)) return false;

			FormulaCompositionViewModel?.SetSubRecipeIsChanged();

			// Constraints are fetched only when a swing helper exists and swing is enabled;
			// otherwise the recipe keeps whatever SwingConstraints it already has.
			if (RecipeSwingHelper != null && Wds.SwingEnabled())
			{
				recipe.SwingConstraints = await RecipeSwingHelper.GetSwingConstraints();
			}

			if (recipe.RecipeDeclarationSettings.IsNotNullOrEmpty())
			{
				// Runs against Entity, not the recipe argument, and only when the recipe has
				// declaration settings.
				await ExecuteSharedFunction(SharedFunction.DeclarationFormulaCleanRecipeDeclaration, Entity);
			}

			return true;
		}

		protected async Task<bool> DoPostProcessingProductMasterCheck(Recipe recipe, bool isPostProcessing, bool isMultipleSitesPostProcessing)
		{
			// The server creates linked product masters where needed and returns a result list
			// that is used below both for local updates and for error and permission reporting.
			var response = await ApiClient.ExecuteFunction(ApiFunction.RecipeCreateLinkedProductMasterIfNeeded, recipe, new FunctionArgument() { Json = recipe.ToJsonWithoutRelatedData() });
			var results = response.Result.Json.FromJson<List<CreateLinkedProductMasterResult>>();

			var upFormulMasterGuidInfo = new List<FormulaMasterGuidWithNewPmInfo>();
			foreach (var x in results.Where(x => x.ProductMasterIsLinked))
			{
				// Finds the main recipe or the included sub-formula with this id. The server's
				// product master id, Ts and modification fields are copied onto that in-memory
				// object so it matches what the server stored.
				var recipeWithModifications = (Recipe)recipe.GetSelfOrSubFormula(NorrorelTypedId.Create(BestmixDomainType.Recipe, x.RecipeId));

				recipeWithModifications.ActiveProductProductMasterId = x.ProductMasterId;
				recipeWithModifications.Ts = x.RecipeTs;
				recipeWithModifications.ModifiedOn = x.RecipeModifiedOn;
				recipeWithModifications.ModifiedBy = x.RecipeModifiedBy;
				if (_appSettings.UseRecipeVersions)
				{
					// With recipe versions enabled, FormulaMasterGuid must have a value here,
					// because .Value is read without a check.
					var upfmgi = new FormulaMasterGuidWithNewPmInfo(recipeWithModifications.FormulaMasterGuid.Value, x.ProductMasterId, recipeWithModifications.Id);
					upFormulMasterGuidInfo.Add(upfmgi);
				}
			}

			// All collected versions are sent in a single call, and only when at least one linked
			// product master was found.
			if (upFormulMasterGuidInfo.IsNotNullOrEmpty())
			{
				await ExecuteFunction(ApiFunction.UpdateActiveProductProductMasterIdForAllVersions, new FunctionArgument().WithJsonObject(upFormulMasterGuidInfo));
			}

			// Only the first non-null error is shown. Local updates and the all-versions update
			// above have already been applied before this error is reported.
			var token = results.Select(x => x.ErrorResult).FirstOrDefault(x => x != null);
			if (token != null)
			{
				// Here isPostProcessing wins over the multiple-sites flag. With both flags true,
				// this title is the post-processing label, while ExecutePostProcessingChecks would
				// show the multiple-sites label.
				var title = isPostProcessing ? BestmixToken.UILabel_PostProcessing : isMultipleSitesPostProcessing ? BestmixToken.UILabel_MultipleSitesPostProcessing : BestmixToken.Button_CreateRecipeLabel;
				DialogProvider.ShowMessageBox(this, token, title, MsgBoxButton.OK, MsgBoxImage.Warning);
				return false;
			}

			// Missing default-label permissions only produce an information message; the method
			// still returns true.
			if (results.Any(x => !x.HasPermissionsDefaultLabelSettings))
			{
				DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_WarningDefaultLabelSelectionCannotBeAssigned, BestmixToken.UiLabel_LabelSelection, MsgBoxButton.OK, MsgBoxImage.Information);
			}

			return true;
		}

		private async Task<bool> ShowPostProcessingWizard(Recipe mainRecipe)
		{
			// When any included sub-formula is a clone (CloneFromId not 0), all clones are
			// replaced by their base before the wizard sees the recipe.
			if (mainRecipe.IncludedSubFormulas.Any(x => x.CloneFromId != 0))
			{
				mainRecipe = FormulaHelper.ChangeAllClonesToBase(mainRecipe, SharedBusinessServices);
			}

			// The wizard opens read-only when the user lacks update access or the screen is in
			// view mode.
			var isReadOnly = !HasAccessUpdate || IsViewMode;
			var createProducts = new SharedCreateProducts(ApiClient, mainRecipe, false, isReadOnly, Permissions, _appSettings);
			if (FormulaProductMastersViewModel is RecipeProductMastersViewModel recipeProductMastersViewModel && recipeProductMastersViewModel.ProductMasters != null)
			{
				// Maps each product master id to its sequence so the wizard can follow the order
				// shown in the product masters view.
				createProducts.ProductMastersSequence = recipeProductMastersViewModel.ProductMasters.ToDictionary(x => x.ListProductMaster.Id, x => x.Sequence);
			}

			var stepViewModels = new List<IWizardExPageViewModel>
			{
				new ActionsViewModel(createProducts),
				new ProductsViewModel(createProducts),
				new FinishViewModel(createProducts),
			};

			var settings = new WizardExSettings(BestmixToken.UILabel_PostProcessingForEntity.WithParams(mainRecipe.DisplayValue),
				BestmixImage.PostProcessing,
				UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.PostProcessing_Wizard_Window, 1400, 800),
				UserSettingKey.WizardProgressBarIsCollapsed);

			var context = new WizardExContext(stepViewModels, settings);
			var isCompleted = await DialogProvider.ShowWizardExtended(context, this);

			// Products is reset to an empty collection whether the wizard was completed or
			// cancelled.
			mainRecipe.Products = new OverwritableCollection<Product>();
			if (isCompleted)
			{
				// Only a completed wizard refreshes the active product master, swing references
				// and declaration product masters.
				await HandleActiveProductMasterChanged(true);
				RecipeSwingHelper?.RecalculateReferencesAndConstraints(mainRecipe.ActiveProductProductMasterId, mainRecipe);

				if (FormulaDeclarationViewModel is RecipeDeclarationViewModel recipeDeclarationViewModel)
				{
					await recipeDeclarationViewModel.ReloadProductMasters();
				}
			}

			return isCompleted;
		}

		protected async Task<bool> ExecutePostProcessingChecks(Recipe recipe, bool isPostProcessing, bool isMultipleSitesPostProcessing)
		{
			// Uses Entity's sub-formulas, skipping those with Id -1, and fails if any of them
			// lacks read permission.
			if (Entity.IncludedSubFormulas.Where(x => x.Id != -1).Any(subFormula => !Permissions.HasDataPermission(subFormula, EntityPermission.Read)))
			{
				var msg = isPostProcessing ? BestmixToken.ErrMsg_PostProcessingSubRecipeOrProductNoPermission : BestmixToken.ErrMsg_CannotCreateRecipeLabelsBecauseNoPermissionOnRecipesProductsInComposition;
				var title = isMultipleSitesPostProcessing ? BestmixToken.UILabel_MultipleSitesPostProcessing : isPostProcessing ? BestmixToken.UILabel_PostProcessing : BestmixToken.Button_CreateRecipeLabel;
				DialogProvider.ShowMessageBox(this, msg, title, MsgBoxButton.OK, MsgBoxImage.Information);
				return false;
			}

			// Users with the ignore-blocked-recipe function permission skip the blocked-material
			// check.
			if (!Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe) && BlockedRecipeHelper.HasBlockedIncludedFormulas(recipe))
			{
				var msg = isPostProcessing ? BestmixToken.ErrMsg_PostProcessingNotPossibleForBlockedMaterials : BestmixToken.ErrMsg_CannotCreateRecipeLabelsBecauseBlockedMaterialsInComposition;
				var title = isMultipleSitesPostProcessing ? BestmixToken.UILabel_MultipleSitesPostProcessing : isPostProcessing ? BestmixToken.UILabel_PostProcessing : BestmixToken.Button_CreateRecipeLabel;
				DialogProvider.ShowMessageBox(this, msg, title, MsgBoxButton.OK, MsgBoxImage.Error);
				return false;
			}

			// Only applies when recipe versions are enabled, and fails when the composition holds
			// more than one version of the same sub-recipe.
			if (_appSettings.UseRecipeVersions && RecipeVersionHelper.HasMultipleVersionsOfSameRecipe(Entity.IncludedSubRecipes))
			{
				var msg = isPostProcessing ? BestmixToken.ErrMsg_PostProcessingMultipleVersionsOfSameRecipeInComposition : BestmixToken.ErrMsg_CannotCreateRecipeLabelsMultipleVersionsSameSubRecipe;
				var title = isMultipleSitesPostProcessing ? BestmixToken.UILabel_MultipleSitesPostProcessing : isPostProcessing ? BestmixToken.UILabel_PostProcessing : BestmixToken.Button_CreateRecipeLabel;
				DialogProvider.ShowMessageBox(this, msg, title, MsgBoxButton.OK, MsgBoxImage.Error);
				return false;
			}

			// The status check always gets the post-processing title, whatever the two flags are.
			if (!ExecutePostProcessingStatusChecks(recipe, BestmixToken.UILabel_PostProcessing))
			{
				return false;
			}

			// The remaining checks run only when the user can edit: read-only users pass without
			// the template check or the server-side description update.
			if(HasAccessUpdate && !IsViewMode)
			{
				if (isPostProcessing)
				{
					// Template read permission is checked only in post-processing mode.
					var productMasters = await GetProductMasters();
					if (productMasters.Any(x => !Permissions.HasDataPermission(x.ProductMasterTemplate, EntityPermission.Read)))
					{
						DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_YouNeedToSelectAProductMasterTemplateInAppSettingsWithAtLeastReadPermissions, isMultipleSitesPostProcessing ? BestmixToken.UILabel_MultipleSitesPostProcessing : BestmixToken.UILabel_PostProcessing, MsgBoxButton.OK, MsgBoxImage.Information);
						return false;
					}
				}

				List<Recipe> lightWeightRecipes;
				using (NorrorelTracker.StartRequest("ExecutePostProcessingChecks CreateLightWeightRecipes"))
				{
					// isPostProcessing is passed as includeSubs, so sub-recipes are included only
					// in post-processing mode.
					lightWeightRecipes = CreateLightWeightRecipes(recipe, isPostProcessing);
				}
				// The argument always sets alwaysUpdate and isPostProcessing to true, whatever
				// this method's own isPostProcessing value is.
				var productMasterUpdateArgs = new FormulaUpdateProductMasterDescriptionsArg(lightWeightRecipes, alwaysUpdate: true, isPostProcessing: true);
				var jsonResp = await ExecuteFunction(ApiFunction.RecipeUpdateProductMasterDescriptionsIfNecessary, recipe, productMasterUpdateArgs);
				// A false result from the server is reported as missing update rights on the
				// product master for recipe.Code.
				if (!jsonResp.Result.Json.FromJson<bool>())
				{
					var msg = isPostProcessing ? BestmixToken.ErrMsg_PostProcessingNotPossibleBecauseNoUpdateRightsOnProductMaster.WithParams(recipe.Code) : BestmixToken.ErrMsg_CannotCreateRecipeLabelsBecauseNoPermissionOnProductMaster.WithParams(recipe.Code);
					var title = isMultipleSitesPostProcessing ? BestmixToken.UILabel_MultipleSitesPostProcessing : isPostProcessing ? BestmixToken.UILabel_PostProcessing : BestmixToken.Button_CreateRecipeLabel;
					DialogProvider.ShowMessageBox(this, msg, title, MsgBoxButton.OK, MsgBoxImage.Information);
					return false;
				}
			}

			return true;
		}

		protected bool ExecutePostProcessingStatusChecks(Recipe recipe, NorrorelTranslateToken title)
		{
			// The main recipe is checked before any sub-recipe, so a failing main recipe shows
			// only this message.
			if (!recipe.CanExecutePostProcessing())
			{
				DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_MissingStatusSetting_CannotPostProcess, title, MsgBoxButton.OK, MsgBoxImage.Warning);
				return false;
			}

			// The tree built from the composition is used to decide which sub-recipe nodes take
			// part.
			var tree = FormulaMaterialTreeHelper.BuildTreeFromComposition(recipe);
			// Every sub-recipe counts, except those rejected on base in their parent's composition.
			var subRecipeByTypedId = recipe.IncludedSubRecipes.ToDictionary(x => x.GetTypedId());
			// The accept-all predicate means the helper's own participation rules decide which
			// sub-recipes are checked.
			var participatingRecipeNodeIds = RecipeSharedDomainPostProcessingHelper.DetermineParticipatingRecipeNodeIds(
				recipe, tree, typedId => subRecipeByTypedId.GetValueForKey(typedId), _ => true);
			var subRecipes = RecipeSharedDomainPostProcessingHelper.GetParticipatingSubRecipes(tree, subRecipeByTypedId, participatingRecipeNodeIds);
			// A single participating sub-recipe that cannot be post-processed blocks the whole
			// operation.
			if (subRecipes.Any(subRecipe => !subRecipe.CanExecutePostProcessing()))
			{
				DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_YouCannotPostProcessBecauseAtLeastOneSubRecipes, title, MsgBoxButton.OK, MsgBoxImage.Warning);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Builds reduced copies by converting each recipe to a list object and back, then copying
		/// Description and ExtendedDescription from the source onto each copy.
		/// </summary>
		private List<Recipe> CreateLightWeightRecipes(Recipe recipe, bool includeSubs = true)
		{
			// With includeSubs, the included sub-recipes come first and the main recipe last;
			// otherwise the list holds only the main recipe.
			var recipes = includeSubs ? recipe.IncludedSubRecipes.Concat(new List<Recipe> { recipe }) : new List<Recipe>() { recipe };

			var recipesWithReferences = new List<Recipe>();
			foreach (var mainRecipe in recipes)
			{
				var recipeWithReferences = (Recipe)mainRecipe.ConvertToListObject().ConvertToDomainObject();
				recipeWithReferences.Description = mainRecipe.Description;
				recipeWithReferences.ExtendedDescription = mainRecipe.ExtendedDescription;
				recipesWithReferences.Add(recipeWithReferences);
			}

			return recipesWithReferences;
		}
	}
}
