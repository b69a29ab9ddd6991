/*
 * Builds the consumption report wizard page where the user picks the individual ingredients,
 * recipes and products to include. When the page is activated and the shared state has pending
 * changes, it asks the server which material ids apply to the current configuration and builds a
 * selection list for each material kind that the configuration's composition display type and
 * consolidation flag allow. Changing any selection marks the shared state as changed, and leaving
 * the page copies the selected ids and the recipe-to-product pairs back into the shared state.
 * CreateContext must finish before OnLeave for the selections to carry anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Documents;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Report;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using PropertyChanged;

namespace Bestmix.Frontend.ViewModels.Wizard.ListReports
{
    public class RecipeConsumptionSettingsViewModel : WizardPageViewModelBase
    {
        /// <summary>
        /// Wizard state shared with other pages; this page reads its Configuration and writes the
        /// selected ids and change flags into it.
        /// </summary>
        protected readonly ISharedRecipeConsumption SharedState;

        public RecipeConsumptionSettingsViewModel(ISharedRecipeConsumption sharedRecipeState, NorrorelTranslateToken headerToken)
        {
            this.SharedState = sharedRecipeState;
            this.Header = headerToken;
        }

        public override NorrorelTranslateToken DisplayToken
        {
            get
            {
                return BestmixToken.Navigation_Consumption;
            }
        }

       
        /// <summary>
        /// Set only in OnActivated, from the same conditions CreateContext uses to decide whether
        /// the matching selection list is built.
        /// </summary>
        public bool RecipesSettingsFormVisible { get; set; }
        public bool ProductsSettingsFormVisible { get; set; }

        public ISelectEntityViewModel<ListIngredient> IngredientsSelection { get; protected set; }
        public ISelectEntityViewModel<ListRecipe> RecipesSelection { get; protected set; }
        public ISelectEntityViewModel<ListProduct> ProductsSelection { get; protected set; }

        /// <summary>
        /// Taken unchanged from the server response in CreateContext and passed to the shared state
        /// in OnLeave.
        /// </summary>
        public List<Tuple<int, int>> RecipeIdsWithLinkedActiveProductIds { get; protected set; }
        
        public override async Task OnActivated()
        {
            await base.OnActivated();

            // Rebuilds only when an earlier page has flagged a change, so returning to this page
            // without changes keeps the user's current selections.
            if (this.SharedState.HasPendingChanges)
            {
                var compositionDisplayType = this.SharedState.Configuration.Settings.RecipeCompositionDisplayType;
                var isConsolidated = this.SharedState.Configuration.Settings.IsConsolidatedComsumption;
                // For example, RecipeAndActiveProduct with consolidation off shows both forms,
                // Recipe shows only the recipe form, and any type with consolidation on shows
                // neither.
                this.RecipesSettingsFormVisible = (compositionDisplayType == BestmixRecipeCompositionDisplayType.RecipeAndActiveProduct
                   || compositionDisplayType == BestmixRecipeCompositionDisplayType.Recipe)
                   
                   && !isConsolidated;

                this.ProductsSettingsFormVisible = (compositionDisplayType == BestmixRecipeCompositionDisplayType.RecipeAndActiveProduct
                   || compositionDisplayType == BestmixRecipeCompositionDisplayType.ActiveProduct)

                   && !isConsolidated;

                await this.CreateContext();

                // The pending flag is cleared only after the lists are rebuilt, and the page then
                // reports a selection change.
                this.SharedState.HasPendingChanges = false;
                this.SharedState.IndividualSelectionChanged = true;
            }
        }

        public override Task<bool> OnLeave(WizardPageDirection direction)
        {
            // A selection that was never built leaves its id list in the shared state as null
            // rather than empty.
            this.SharedState.IncludedIngredientIds = this.IngredientsSelection?.SelectedItems?.Select(x => x.Id).ToList();
            this.SharedState.IncludedRecipeIds = this.RecipesSelection?.SelectedItems?.Select(x => x.Id).ToList();
            this.SharedState.IncludedProductIds = this.ProductsSelection?.SelectedItems?.Select(x => x.Id).ToList();
            this.SharedState.RecipeIdsWithLinkedActiveProductIds = this.RecipeIdsWithLinkedActiveProductIds;
            return base.OnLeave(direction);
        }

        public async Task CreateContext()
        {
            var compositionDisplayType = this.SharedState.Configuration.Settings.RecipeCompositionDisplayType;
            var isConsolidated = this.SharedState.Configuration.Settings.IsConsolidatedComsumption;

            // Cleared first so that any list the current settings skip stays null instead of
            // holding items from an earlier configuration.
            this.IngredientsSelection = null;
            this.RecipesSelection = null;
            this.ProductsSelection = null;

            // Get all relevant material ids
            var answer = await this.ExecuteFunction(ApiFunction.GetIncludedMaterialIdsForMaterialConsumption, this.SharedState.Configuration);
            // The response carries the included ingredient, recipe and product ids plus the
            // recipe-to-product pairs.
            var response = answer.Result.Json.FromJson<GetIncludedMaterialIdsForMaterialConsumptionRowsArg>();



            var ingredientIds = response.IncludedIngredientIds;
            var subRecipeIds = response.IncludedRecipeIds;
            var subProductIds = response.IncludedProductIds;

            this.RecipeIdsWithLinkedActiveProductIds = response.RecipeIdsWithLinkedActiveProductIds;



            // Ingredients are already loaded from the database
            var customIngredients = new SelectFromListContext<ListIngredient>
            {
                CustomItems = (await this.ApiClient.GetListObjects<ListIngredient>())
                    .Where(x => ingredientIds.Contains(x.Id)).ToList(),
                HideFolderNavigationPane = true,
                HideSelectedItemsPane = true
            };
            // Each selection view model is built from a custom item list with the folder
            // navigation and selected-items panes hidden.
            this.IngredientsSelection = SelectEntityViewModelFactory.CreateInstance<ListIngredient>(true, null, null, null,
                null, null, customIngredients, false, true, null, null, false, null, false, true);
            // Every selection uses the same callback, so a change in any list sets the shared
            // change flag.
            IngredientsSelection.EntitySelectionUpdated = this.OnEntitySelectionUpdated;

            // These checks compare the display types by Name, while OnActivated compares the
            // values themselves.
            if (compositionDisplayType.Name == BestmixRecipeCompositionDisplayType.RecipeAndActiveProduct.Name
                || compositionDisplayType.Name == BestmixRecipeCompositionDisplayType.Recipe.Name)
            {
                if(!isConsolidated) {
                    // Recipes are also already loaded from the database
                    var customRecipes = new SelectFromListContext<ListRecipe>
                    {
                        CustomItems = (await this.ApiClient.GetListObjects<ListRecipe>())
                        .Where(x => subRecipeIds.Contains(x.Id)).ToList(),
                        HideFolderNavigationPane = true,
                        HideSelectedItemsPane = true
                    };
                    this.RecipesSelection = SelectEntityViewModelFactory.CreateInstance<ListRecipe>(true, null, null, null, null,
                        null, customRecipes, false, true, null, null, false, null, false, true);
                    RecipesSelection.EntitySelectionUpdated = this.OnEntitySelectionUpdated;
                }
            }

            if (compositionDisplayType.Name == BestmixRecipeCompositionDisplayType.RecipeAndActiveProduct.Name
                || compositionDisplayType.Name == BestmixRecipeCompositionDisplayType.ActiveProduct.Name)
            {
                if (!isConsolidated)
                {
                    // Products need to be loaded from the database
                    var customProducts = new SelectFromListContext<ListProduct>
                    {
                        CustomItems = (await this.ExecuteFunction(ApiFunction.GetListProductsById, new Product(), new FunctionArgument().WithJsonObject(subProductIds))).Result.Json.FromJson<List<ListProduct>>(),
                        HideFolderNavigationPane = true,
                        HideSelectedItemsPane = true
                    };
                    this.ProductsSelection = SelectEntityViewModelFactory.CreateInstance<ListProduct>(true, null, null, null, null,
                        null, customProducts, false, true, null, null, false, null, false, true);
                    ProductsSelection.EntitySelectionUpdated = this.OnEntitySelectionUpdated;
                }
            }
        }

        /// <summary>
        /// Returns an already completed task because it only sets the flag.
        /// </summary>
        private Task OnEntitySelectionUpdated()
        {
            this.SharedState.IndividualSelectionChanged = true;
            return Task.CompletedTask;
        }

        /// <summary>
        /// The page passes only when the base check passes and the Errors collection is empty.
        /// </summary>
        public override async Task<bool> EvaluatePage()
        {
            if(!await base.EvaluatePage())
            {
                return false;
            }

            return !this.Errors.Any();
        }

    }
}
