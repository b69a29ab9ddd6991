/*
 * Adds materials to a formula's composition and works out which ingredients and recipes can be
 * offered for the formula's site. Adding goes through a shared function under a semaphore.
 * Afterwards the materials are either registered as own materials and the composition is rebuilt,
 * or, when entity locking is required and the locks are not granted, they are removed again.
 * Availability checks load the set of ids for a site once into a cached task property, then map
 * list items to translated Available/Unavailable strings or to true/false/null. FilterIngredients
 * composes a list filter from customer, site assignment, availability image and enzyme conditions.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.Formulas.ConsolidatedCompositions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Ingredients;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Caliburn.Micro;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public partial class FormulaCompositionControlViewModel<TFormula> : ViewModelBase,
        IFormulaCompositionControlViewModel,
        IHasEntity,
        IHandle<RecipeSwingHelper.SwingConstraintsChanged>,
        IHandle<RecipeSwingHelper.SwingUseConstraintsChanged>,
        INorrorelGridPasteContentHandler
        where TFormula : Formula
    {
        /// <summary>
        /// The parent is the first included concentrate sub-formula when this control shows the
        /// concentrate, and the formula itself otherwise. When overrideIsConcentrate is not null,
        /// it replaces _isConcentrate as the concentrate flag for every material added in this
        /// call.
        /// </summary>
        private async Task AddMaterialsToComposition(List<NorrorelTypedId> materialsToAdd, bool? overrideIsConcentrate = null)
        {
            // Composition changes run one at a time. The release sits in the finally block, so the
            // early return after a failed add still frees the semaphore.
            await _semaphoreCompositionManipulation.WaitAsync();
            try
            {
                // First throws if _isConcentrate is set but no included sub-formula is flagged as
                // a concentrate.
                var parentFormulaTypedId = (_isConcentrate
                    ? (DomainObject)Formula.IncludedSubFormulas.First(x => x.IsConcentrate)
                    : Formula).GetTypedId();

                var formulaMaterialArgs =
                    materialsToAdd.Select(
                        typedId => new FormulaAddMaterialArg(
                            parentFormulaTypedId,
                            typedId,
                            overrideIsConcentrate ?? _isConcentrate))
                        .ToList();

                // The result's Json carries the typed ids the add call reported as added. Those
                // ids, not materialsToAdd, drive every later step.
                var result = await ExecuteSharedFunction(SharedFunction.FormulaAddMaterialsToComposition, Formula,
                    new FormulaAddMaterialsArg(formulaMaterialArgs, false)
                    {
                        DefaultConstraintTypeName = GetDefaultConstraintTypeName()
                    });

                // On failure nothing changes locally, and neither the controller nor
                // MaterialCompositionChanged is notified.
                if (!result.Success)
                {
                    return;
                }

                var addedMaterialTypedIds = result.Result.Json.FromJson<List<NorrorelTypedId>>();
                // A single cache for this call, read through GetOrAdd with the set of added ids as
                // the key.
                var consolidatedCompositionCache = new ConsolidatedCompositionCache();

                // The lock strategy either locks the entities or shows the multi-user data
                // control. Only the EntitiesLocked answer keeps the added materials.
                if (EntityLockHelper.ShouldLockEntities(Formula, Permissions, IsViewMode))
                {
                    switch (await Controller.FormulaEditLockStrategy.AddLocksToGroupOrShowMdc(
                        EntityLockActionType.AddingMaterial(Formula),
                        Formula,
                        FormulaCompositionViewModel.FormulaEditViewModel))
                    {
                        case LockResult.EntitiesLocked:
                            {
                                // Same sequence as the unlocked branch: register own materials,
                                // apply push/pull commands when the formula is a recipe, then
                                // rebuild the composition for the added ids.
                                AddOwnMaterials(parentFormulaTypedId, addedMaterialTypedIds);
                                if (Formula is Recipe recipe && Controller.FormulaPushPullFrameworkCacheHelper != null)
                                {
                                    // Push/pull commands are applied only when the formula is a
                                    // Recipe and the controller has a push/pull cache helper.
                                    // Target values come from the consolidated composition of the
                                    // added id set.
                                    var latestTargetValuesCache = consolidatedCompositionCache.GetOrAdd(addedMaterialTypedIds.ToHashSet(), Formula);
                                    await Controller.FormulaPushPullFrameworkCacheHelper.ApplyLatestPushPullCommandsToNewMaterials(recipe, addedMaterialTypedIds, latestTargetValuesCache);
                                }
                                await BuildComposition(addedMaterialTypedIds);
                            }
                            break;
                        // Any answer other than Yes undoes the addition by removing the
                        // parent/material pairs that the add call reported as added.
                        default:
                            {
                                // Rebuilds the same parent/material/concentrate-flag triples that
                                // were used for the add and casts them to the base
                                // FormulaMaterialArg. The automatic evaluation and financial run
                                // flags are passed along.
                                var result2 = await ExecuteSharedFunction(SharedFunction.FormulaRemoveMaterials, Formula,
                                    new FormulaRemoveMaterialsArg(new FormulaMaterialsArg(addedMaterialTypedIds.Select(typedId => new FormulaAddMaterialArg(parentFormulaTypedId, typedId, overrideIsConcentrate ?? _isConcentrate)).Cast<FormulaMaterialArg>().ToList()), AutomaticRunEvaluationEquation, AutomaticRunFinancialEquation));

                                // A failed removal still notifies the edit view model, with a
                                // result constructed from false, so the post-function handling
                                // runs whether or not the undo succeeded.
                                var executedFormulaFunctionResult = result2.Success ? result2.Result.Json.FromJson<ExecutedFormulaFunctionResult>() : new ExecutedFormulaFunctionResult(false);
                                await FormulaCompositionViewModel.FormulaEditViewModel
                                    .OnAfterExecutedFormulaFunction(executedFormulaFunctionResult);
                            }
                            break;
                    }
                }
                else
                {
                    AddOwnMaterials(parentFormulaTypedId, addedMaterialTypedIds);
                    if (Formula is Recipe recipe && Controller.FormulaPushPullFrameworkCacheHelper != null)
                    {
                        var latestTargetValuesCache = consolidatedCompositionCache.GetOrAdd(addedMaterialTypedIds.ToHashSet(), Formula);
                        await Controller.FormulaPushPullFrameworkCacheHelper.ApplyLatestPushPullCommandsToNewMaterials(recipe, addedMaterialTypedIds, latestTargetValuesCache);
                    }
                    await BuildComposition(addedMaterialTypedIds);
                }

                // Reached after every branch, including the undo, so the controller and
                // MaterialCompositionChanged listeners are notified even when the addition was
                // reverted.
                Controller.OnMaterialConstraintEdited(Formula, SingleFormulaChanges.None);
                MaterialCompositionChanged?.Invoke(this, EventArgs.Empty);
            }
            finally
            {
                _semaphoreCompositionManipulation.Release();
            }
        }

        /// <summary>
        /// Each added material is recorded in the own-materials dictionary under its parent, but
        /// only when a helper exists; a null list is skipped. The evaluation-before-optimize flag
        /// is set in every case, so the next optimization re-evaluates first.
        /// </summary>
        public void AddOwnMaterials(NorrorelTypedId parentFormulaTypedId, List<NorrorelTypedId> addedMaterialTypedIds)
        {
            if (_ownMaterialsHelper != null)
            {
                addedMaterialTypedIds?.ForEach(addedMaterialTypedId =>
                    _ownMaterialsHelper.AddIngredientsToOwnMaterialDictionary(addedMaterialTypedId, parentFormulaTypedId, null));
            }

            Formula.ExecuteEvaluationBeforeOptimize = true;
        }

        /// <summary>
        /// For callers that added materials by another route and need the local follow-up. It does
        /// not apply push/pull commands, unlike AddMaterialsToComposition.
        /// </summary>
        public async Task AddOwnMaterialsAndRebuildComposition(NorrorelTypedId parentFormulaTypedId, List<NorrorelTypedId> addedMaterialTypedIds)
        {
            AddOwnMaterials(parentFormulaTypedId, addedMaterialTypedIds);
            await BuildComposition(addedMaterialTypedIds);
        }

        #region GetListObjects helpers
        /// <summary>
        /// Wraps every ingredient returned by the API with its customer overlay description and a
        /// site availability string. The first item triggers loading of the site's id set, and the
        /// remaining items reuse it.
        /// </summary>
        public async Task<List<FormulaListIngredientWrapper>> GetFormulaListIngredientWrapper()
        {
            var allIngredients = await base.ApiClient.GetListObjects<ListIngredient>();
            var overlayDictionary = await Controller.GetIngredientOverlayDescriptionsForCustomer(_isConcentrate);
            return allIngredients.Select(x =>
            {
                string siteStatus = DetermineIngredientAvailableForSiteMainFormulaOrLinkedConcentrate(x);
                return new FormulaListIngredientWrapper(x.Id, overlayDictionary.GetValueForKey(x.Id), siteStatus);
            }).ToList();
        }

        /// <summary>
        /// Setting the task to null makes the next availability check load the ids from the server
        /// again.
        /// </summary>
        public void ClearIngredientsAvailableForSiteCache()
        {
            AllIngredientsAvailableForSiteMainOrLinkedConcentrate = null;
        }

        /// <summary>
        /// Holds the loading task rather than the set, so one request serves all later lookups. The
        /// setter raises PropertyChanged only when a different task instance is assigned.
        /// </summary>
        protected Task<HashSet<int>> AllIngredientsAvailableForSiteMainOrLinkedConcentrate
        {
            get;
            set
            {
                if (object.Equals(field, value))
                {
                    return;
                }

                field = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The site is the formula's own site, unless this control shows the concentrate and the
        /// formula links a concentrate recipe; then the concentrate recipe's site is used. The task
        /// is stored before it is awaited inside RunSync, so .Result below reads a completed task.
        /// </summary>
        private string DetermineIngredientAvailableForSiteMainFormulaOrLinkedConcentrate(object arg)
        {
            if (AllIngredientsAvailableForSiteMainOrLinkedConcentrate == null)
            {
                AsyncHelpers.RunSync(async () =>
                {
                    var siteId = !_isConcentrate || !Formula.ConcentrateRecipeId.HasValue
                        ? Formula.SiteId
                        : Formula.ConcentrateRecipe.SiteId;

                    await (AllIngredientsAvailableForSiteMainOrLinkedConcentrate = GetAllIngredientsAvailableForSite(siteId));
                });
            }

            return DetermineIngredientAvailable(arg, AllIngredientsAvailableForSiteMainOrLinkedConcentrate.Result);
        }

        /// <summary>
        /// Accepts a wrapper, a selection value holding a wrapper, or a raw ListIngredient; null or
        /// any other type yields null. Example: with available ids {3, 5}, a ListIngredient with Id
        /// 4 gets the translated Unavailable text.
        /// </summary>
        private string DetermineIngredientAvailable(object arg, HashSet<int> availableIngredientIds)
        {
            if (arg == null)
            {
                return null;
            }

            if (arg is FormulaListIngredientWrapper x0)
            {
                if (!availableIngredientIds.Contains(x0.Id))
                {
                    return BestmixToken.Field_UnAvailable.TokenTranslatedValue;
                }

                return BestmixToken.Field_Available.TokenTranslatedValue;
            }

            if (arg is SelectionValue<FormulaListIngredientWrapper> x1)
            {
                if (!availableIngredientIds.Contains(x1.Value.Id))
                {
                    return BestmixToken.Field_UnAvailable.TokenTranslatedValue;
                }

                return BestmixToken.Field_Available.TokenTranslatedValue;
            }

            if (arg is ListIngredient x2)
            {
                if (!availableIngredientIds.Contains(x2.Id))
                {
                    return BestmixToken.Field_UnAvailable.TokenTranslatedValue;
                }

                return BestmixToken.Field_Available.TokenTranslatedValue;
            }

            return null;
        }

        /// <summary>
        /// Turns the translated string back into a bool for bindings: true for available, false for
        /// unavailable, and null for unsupported item types. The comparison uses the current
        /// translated token values, so both sides come from the same translation.
        /// </summary>
        public object DetermineIngredientStatus(object arg)
        {
            string computedAvailabilityString = DetermineIngredientAvailableForSiteMainFormulaOrLinkedConcentrate(arg);

            if (computedAvailabilityString == null)
            {
                return null;
            }

            if (computedAvailabilityString.ToString() == BestmixToken.Field_Available.TokenTranslatedValue)
            {
                return true;
            }
            else if (computedAvailabilityString.ToString() == BestmixToken.Field_UnAvailable.TokenTranslatedValue)
            {
                return false;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Sends the site id as the only int argument. The Json list of ints becomes a set, so
        /// duplicate ids collapse and lookups are by id.
        /// </summary>
        private async Task<HashSet<int>> GetAllIngredientsAvailableForSite(int siteId)
        {
            var result = await ExecuteFunction(
                ApiFunction.GetAllIngredientsAvailableForSite,
                new IngredientProductionProperty(),
                new FunctionArgument().WithInt(siteId));

            return new HashSet<int>(result.Result.Json.FromJson<List<int>>());
        }

        private async Task<HashSet<int>> GetAllRecipesAvailableForSite(int siteId)
        {
            var result = await ExecuteFunction(
                ApiFunction.GetAllRecipesAvailableForSite,
                new RecipeProductionProperty(),
                new FunctionArgument().WithInt(siteId));


            return new HashSet<int>(result.Result.Json.FromJson<List<int>>());
        }

        /// <summary>
        /// Sort order puts customer recipes (CustomerId not -1) first. Next come recipes of the
        /// formula's own site, since false sorts before true. Ties are broken by site description,
        /// then by code.
        /// </summary>
        public async Task<List<FormulaListRecipeWrapper>> GetFormulaListRecipeWrappers()
        {
            var allRecipes = await base.ApiClient.GetListObjects<ListRecipe>();

            return allRecipes.Select(r =>
                {
                    string availableStatus = DetermineRecipeAvailableForSiteMainFormula(r);
                    return new FormulaListRecipeWrapper(r.Id, availableStatus);
                })
                .OrderByDescending(x => x.CustomerId != -1)
                .ThenBy(x => x.SiteId != Formula.SiteId)
                .ThenBy(x => x.Site.DescriptionOrNoDescription)
                .ThenBy(x => x.Code)
                .ToList();
        }

        /// <summary>
        /// Same caching pattern as the ingredient set, kept as a separate task for recipe ids.
        /// </summary>
        protected Task<HashSet<int>> AllRecipesAvailableForSiteMain
        {
            get;
            set
            {
                if (object.Equals(field, value))
                {
                    return;
                }

                field = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Chooses the site exactly as the ingredient check does, with the concentrate recipe's
        /// site used only for a concentrate view with a linked concentrate recipe.
        /// </summary>
        private string DetermineRecipeAvailableForSiteMainFormula(object arg)
        {
            if (AllRecipesAvailableForSiteMain == null)
            {
                AsyncHelpers.RunSync(async () =>
                {
                    var siteId = !_isConcentrate || !Formula.ConcentrateRecipeId.HasValue
                        ? Formula.SiteId
                        : Formula.ConcentrateRecipe.SiteId;

                    await (AllRecipesAvailableForSiteMain = GetAllRecipesAvailableForSite(siteId));
                });
            }

            return DetermineRecipeAvailable(arg, AllRecipesAvailableForSiteMain.Result);
        }

        /// <summary>
        /// A recipe is unavailable when its id is missing from the site set. It is also unavailable
        /// when the general setting marks sub-recipes unavailable in customer recipes, the formula
        /// is a customer Recipe, and the candidate has no customer. Example: with the setting on, a
        /// customer recipe and a general recipe present in the site set, the result is Unavailable.
        /// </summary>
        private string DetermineRecipeAvailable(object arg, HashSet<int> availableRecipeIds)
        {
            if (arg == null)
            {
                return null;
            }

            bool hasCustomerFilter =
                ApplicationSettings.GeneralSubRecipesUnavailableInCustomerRecipes && Formula is Recipe formulaRecipe && formulaRecipe.HasCustomer;

            if (arg is FormulaListRecipeWrapper x0)
            {
                if ((hasCustomerFilter && !x0.HasCustomer)
                    || !availableRecipeIds.Contains(x0.Id))
                {
                    return BestmixToken.Field_UnAvailable.TokenTranslatedValue;
                }

                return BestmixToken.Field_Available.TokenTranslatedValue;
            }

            if (arg is SelectionValue<FormulaListRecipeWrapper> x1)
            {
                if ((hasCustomerFilter && !x1.Value.HasCustomer)
                    || !availableRecipeIds.Contains(x1.Value.Id))
                {
                    return BestmixToken.Field_UnAvailable.TokenTranslatedValue;
                }

                return BestmixToken.Field_Available.TokenTranslatedValue;
            }

            if (arg is ListRecipe x2)
            {
                if ((hasCustomerFilter && !x2.HasCustomer)
                    || !availableRecipeIds.Contains(x2.Id))
                {
                    return BestmixToken.Field_UnAvailable.TokenTranslatedValue;
                }

                return BestmixToken.Field_Available.TokenTranslatedValue;
            }

            return null;
        }

        /// <summary>
        /// Same mapping as DetermineIngredientStatus: true, false, or null when the item type is
        /// not one of the three recipe shapes.
        /// </summary>
        public object DetermineRecipeStatus(object arg)
        {
            string computedAvailabilityString = DetermineRecipeAvailableForSiteMainFormula(arg);

            if (computedAvailabilityString == null)
            {
                return null;
            }

            if (computedAvailabilityString.ToString() == BestmixToken.Field_Available.TokenTranslatedValue)
            {
                return true;
            }
            else if (computedAvailabilityString.ToString() == BestmixToken.Field_UnAvailable.TokenTranslatedValue)
            {
                return false;
            }
            else
            {
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Swaps in the concentrate sub-recipe only when the concentrate view is active, this
        /// control is for the concentrate, the argument is this control's Formula, it formulates as
        /// concentrate, and a concentrate recipe id is set. If no included sub-recipe is flagged as
        /// a concentrate, it falls back to Formula. Any other formula is returned unchanged.
        /// </summary>
        private Formula FormulaForFilter(Formula formula)
        {
            if (IsConcentrateView && _isConcentrate && formula == Formula && Formula.FormulateAsConcentrate)
            {
                if (Formula.ConcentrateRecipeId != null)
                {
                    formula = Formula.IncludedSubRecipes.FirstOrDefault(x => x.IsConcentrate) ??
                              Formula;
                }
            }

            return formula;
        }

        /// <summary>
        /// Builds (customer match AND (general OR assigned at site)), then ORs in the availability
        /// image condition and ANDs in the enzyme condition. Example: for customer 7 an ingredient must have CustomerId
        /// 7 and also CustomerId -1 or be assigned, so only assigned customer ingredients pass.
        /// </summary>
        public async Task<NorrorelFilter<FormulaListIngredientWrapper>> FilterIngredients(Formula formula, bool allowFilteringAvailabilityByImage, bool filterOutEnzymes = false)
        {
            // Starts as a filter built with no condition. It is replaced by a customer-id match
            // only when the formula has a customer, meaning an id other than -1.
            NorrorelFilter<FormulaListIngredientWrapper> filter = new NorrorelFilter<FormulaListIngredientWrapper>();

            // Site and customer come from FormulaForFilter, so a concentrate view filters by the
            // concentrate recipe's site and customer.
            var (siteId, formulaCustomerId) = GetSiteAndCustomerIdsForFiltering(formula);

            var generalIngredientFilter = new NorrorelFilter<FormulaListIngredientWrapper>(x => x.CustomerId,
                    NorrorelFilterOperator.Equal, -1);

            // filter on assigned ingredients
            var assignedIngredientSubFilter = await GetAssignedIngredientsFilter(siteId);

            // The assigned part may carry no id list when the site has no assigned ingredients.
            var customerSubFilter = new NorrorelFilter<FormulaListIngredientWrapper>(NorrorelBooleanOperator.Or,
                new INorrorelFilter[] { generalIngredientFilter, assignedIngredientSubFilter });

            if (formulaCustomerId != -1)
            {
                filter = new NorrorelFilter<FormulaListIngredientWrapper>(x => x.CustomerId,
                    NorrorelFilterOperator.Equal, formulaCustomerId);
            }

            filter = new NorrorelFilter<FormulaListIngredientWrapper>(NorrorelBooleanOperator.And, new INorrorelFilter[] { filter, customerSubFilter });

            // The image condition is ORed at the top level, so an ingredient whose override image
            // is the available status passes even if it fails the customer and site conditions. It
            // applies only when the caller allows it and the site availability filter box is
            // checked.
            if (allowFilteringAvailabilityByImage && FilterHelper.IsIngredientSiteAvailabilityFilterChecked())
            {
                var availableStatusSubfilter = new NorrorelFilter<FormulaListIngredientWrapper>(x => x.OverrideImage.Name,
                    NorrorelFilterOperator.Equal, NorrorelImage.AvailableStatus.Name);

                filter = new NorrorelFilter<FormulaListIngredientWrapper>(NorrorelBooleanOperator.Or, new INorrorelFilter[] { filter, availableStatusSubfilter });
            }

            // ANDed in: only ingredients with no enzyme type pass, on top of the earlier
            // conditions.
            if (filterOutEnzymes)
            {
                var enzymeTypeNameSubfilter = new NorrorelFilter<FormulaListIngredientWrapper>(x => x.EnzymeTypeName,
                    NorrorelFilterOperator.IsNull, null);

                filter = new NorrorelFilter<FormulaListIngredientWrapper>(NorrorelBooleanOperator.And, new INorrorelFilter[] { filter, enzymeTypeNameSubfilter });
            }

            return filter;
        }

        /// <summary>
        /// Returns the site and customer of the formula chosen by FormulaForFilter, so concentrate
        /// handling stays in one place for filtering.
        /// </summary>
        private (int siteId, int customerId) GetSiteAndCustomerIdsForFiltering(Formula formula)
        {
            var formulaForFilter = FormulaForFilter(formula);
            return (formulaForFilter.SiteId, formulaForFilter.CustomerId);
        }

        /// <summary>
        /// Builds an id-in-list filter from the cached assigned ingredient ids for the site. When
        /// none are assigned, it returns a filter built with no condition instead of an empty id
        /// list.
        /// </summary>
        private async Task<NorrorelFilter<FormulaListIngredientWrapper>> GetAssignedIngredientsFilter(int formulaSiteId)
        {
            var assignedIngredients = await CacheListOfAssignedIngredients(formulaSiteId);

            if (assignedIngredients.Any())
            {
                return new NorrorelFilter<FormulaListIngredientWrapper>(x => x.Id, assignedIngredients);
            }

            return new NorrorelFilter<FormulaListIngredientWrapper>();
        }
    }
}
