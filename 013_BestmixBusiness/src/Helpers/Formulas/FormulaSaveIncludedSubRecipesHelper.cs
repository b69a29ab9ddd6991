/*
 * Saves the sub recipes that a main formula includes, through API functions, and has a second path
 * that saves only their dimensions. DetermineSubRecipes walks the material constraints and
 * composition of the formula tree and collects the non-clone recipes. SaveIncludedRecipes keeps
 * those that have pending changes, drops any that the request-wide conflict registry marks as
 * already saved, and keeps only those the user may update. It then saves them in reverse order.
 * New recipes are saved one at a time so that their temporary negative ids can be mapped to real
 * ids and rewritten across the tree. Existing recipes are saved in one lock-checked batch. Around
 * each API call, clone and active-product references are swapped to their originals and swapped
 * back afterwards.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Security;
using Norrorel.Framework.Tracking;
using Bestmix.Business.Helpers;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.EntityLocks;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using static Bestmix.Business.Helpers.Formulas.CreateRelatedFormulasHelper;

namespace Bestmix.Business.Helpers.Formulas;

/// <summary>
/// Usually built through CreateInstance. The conflict registry may be null, and each use of it is
/// guarded, so cross-component filtering and registration are then skipped.
/// </summary>
public class FormulaSaveIncludedSubRecipesHelper
{
    private readonly ICanExecuteApiFunction _canExecuteApiFunction;

    /// <summary>
    /// Sent as the bool argument of the FormulaSaveRecipes call only; the dimensions call does not
    /// receive it.
    /// </summary>
    private readonly bool _useRecipeVersions;

    private IPermissionSet _permissions;

    private ISecurityManager _securityManager;

    private RelatedFormulasHelper _relatedFormulasHelper;

    private FormulaUsedMainMaterialConstraintsHelper _formulaSaveUsedMainMaterialConstraintsHelper;

    /// <summary>
    /// Request-wide registry of sub recipes already saved by other components; set only when the
    /// server context supplies one.
    /// </summary>
    private readonly Bestmix.Domain.Helpers.SubRecipeSaveConflicts _subRecipeSaveConflicts;

    public FormulaSaveIncludedSubRecipesHelper(ICanExecuteApiFunction canExecuteApiFunction, ISecurityManager securityManager, RelatedFormulasHelper relatedFormulasHelper, FormulaUsedMainMaterialConstraintsHelper mainMaterialConstraintsHelper, IPermissionSet permissions, bool useRecipeVersions, SubRecipeSaveConflicts subRecipeSaveConflicts)
    {
        _canExecuteApiFunction = canExecuteApiFunction;
        _securityManager = securityManager;
        _relatedFormulasHelper = relatedFormulasHelper;
        _permissions = permissions;
        _formulaSaveUsedMainMaterialConstraintsHelper = mainMaterialConstraintsHelper;
        _useRecipeVersions = useRecipeVersions;
        _subRecipeSaveConflicts = subRecipeSaveConflicts;
    }

    /// <summary>
    /// The business services object also serves as the API function executor. Conflicts stay null
    /// unless the context is a server context whose TryGet yields a registry.
    /// </summary>
    public static FormulaSaveIncludedSubRecipesHelper CreateInstance(IBestmixSharedBusinessServices businessServices, IPermissionSet permissions)
    {
        SubRecipeSaveConflicts conflicts = null;
        if (businessServices.Context is INorrorelServerContext serverContext)
        {
            serverContext.TryGet(out conflicts);
        }
        return new FormulaSaveIncludedSubRecipesHelper(businessServices, businessServices.SecurityManager, CreateRelatedFormulasHelper.Create(businessServices), FormulaUsedMainMaterialConstraintsHelper.CreateInstance(businessServices.ApplicationSettings), permissions, businessServices.ApplicationSettings.UseRecipeVersions, conflicts);
    }

    /// <summary>
    /// Saves all the Recipe includes that are part of the main formula.
    /// </summary>
    /// <param name="mainFormula"> The main formula which contains the Recipe includes. </param>
    public async Task SaveIncludedRecipes(Formula mainFormula)
    {
        // A null filter makes every sub recipe found in the formula tree a candidate.
        await SaveIncludedRecipes(mainFormula, null);
    }

    public Task<List<FormulaSaveRecipeDimensionsResult>> SaveIncludedRecipeDimensions(Formula mainFormula)
    {
        return SaveIncludedRecipeDimensions(mainFormula, null);
    }

    public async Task SaveIncludedRecipe(Formula mainFormula, Recipe recipe)
    {
        // The one-recipe filter applies only until a match is found: the matched recipe's whole
        // subtree is collected too, because DetermineSubRecipes clears the filter below a match.
        await SaveIncludedRecipes(mainFormula, new HashSet<Recipe>() { recipe });
    }


    /// <summary>
    /// Order matters here: pending changes are intersected first, then conflicts are removed, then
    /// permissions are filtered, then recipes are saved last-first. New recipes are saved
    /// individually so that later recipes in the loop can reference their real ids. Existing
    /// recipes are collected and saved together after the lock check. The finally block pushes
    /// every real id gained into the whole tree, even when a save throws.
    /// </summary>
    private async Task SaveIncludedRecipes(Formula mainFormula, HashSet<Recipe> includedRecipesToSave)
    {
        /* if the main Formula is a product, we don't have to save anything. */
        if (mainFormula is Product)
        {
            return;
        }

        // Collected from the whole tree, but only recipes that also appear in SubRecipesToSave
        // below are actually saved.
        List<Recipe> subRecipes = DetermineSubRecipes(mainFormula, includedRecipesToSave);
        // Typed ids of sub recipes with a negative, not yet persisted id are handed to
        // SetChangedSubFormulas before SubRecipesToSave is read on the next statement.
        mainFormula.SetChangedSubFormulas(subRecipes.Where(x => x.Id < 0).Select(x => x.GetTypedId()));

        // LINQ Join keeps the order of subRecipes and keeps only those whose typed id is listed in
        // SubRecipesToSave.
        List<Recipe> recipesToSave = subRecipes.Join(
            mainFormula.SubFormulaChanges.SubRecipesToSave,
            x => x.GetTypedId(),
            x => x,
            (x, y) => x).ToList();

        // Filter recipes already saved by a child component within the same request
        if (_subRecipeSaveConflicts != null)
        {
            recipesToSave = FilterAlreadySavedAndWarn(mainFormula, recipesToSave);
        }


        /* all items that need to be saved are stored in the mainformula. */
        if (mainFormula is IHasStatusId hasStatus)
        {
            // Each sub recipe takes the main formula's IgnoreStatusPermissions value before the
            // update permission filter runs on it.
            recipesToSave.ForEach(x => x.IgnoreStatusPermissions = hasStatus.IgnoreStatusPermissions);
        }
        // Recipes the current user may not update are dropped here without any log entry.
        recipesToSave = await _securityManager.FilterAllowedDomainObjects<Recipe>(recipesToSave, EntityPermission.Update);

        if (recipesToSave.Any())
        {
            /* here we go reverse, to save the last recipe first (this way the next child can have a valid parentId. ) */
            recipesToSave.Reverse();
                
            // Maps a temporary negative id to the id the API assigned, e.g. -3 → 1250 after the
            // recipe with id -3 is saved.
            Dictionary<int, int> identities = new();
            /* To make sure that when sub recipe cannot be saved all attributes are being reset as if nothing happened, a try-finally has been added. */
            try
            {
                var recipesToUpdate = new List<Recipe>();
                foreach (Recipe recipe in recipesToSave)
                {
                    //duplicating durable product (create offering based on it) sub recipe that has recursive recipe in its lineage, reference correction
                    bool isNew = (recipe.Id < 0) && recipe.CloneFromId == 0;
                    int previousRecipeId = recipe.Id; /* store negative value to be able to find child recipes*/
                    if (isNew && !recipe.IsConcentrate)
                    {
                        recipe.Id = 0; /* this needs to be 0 for saving on the api. So the recipe will be saved as a new one. */
                    }
                    // Rewrites references in this recipe only (non-recursive) that point to
                    // recipes saved earlier in the loop. For example, a constraint with id -3
                    // becomes 1250 before this recipe is sent.
                    if (identities.Any())
                    {
                        /* the recipe or child recipes */
                        ReplaceIdentities(mainFormula, recipe, identities, false);
                    }
                    if (!recipe.IsConcentrate)
                    {
                        if (isNew)
                        {
                            // If the save fails while the id is still 0, the negative id is
                            // restored so the finally block and the caller still see the temporary
                            // identity, and then the exception is rethrown.
                            try
                            {
                                await SaveRecipes(mainFormula, new List<Recipe>() { recipe });
                            }
                            catch
                            {
                                if (recipe.Id == 0)
                                {
                                    recipe.Id = previousRecipeId;
                                }
                                throw;
                            }
                            // Recorded so that later recipes in the loop and the final recursive
                            // pass can replace -3 with the real id.
                            identities.Add(previousRecipeId, recipe.Id);  /* keep a copy of the negative identities, of the previously new recipe and the new identity. */
                                                                          /* update childs, because when a sub child is included it doesn't have a permanent new identity. And the child become the clone-from formula (clone from negative and is not correct ) */
                            mainFormula.IncludedSubRecipes.Where(x => x.CloneFromId == previousRecipeId).ForEach(x => x.CloneFromId = recipe.Id);
                        }
                        else
                        {
                            // Existing recipes are deferred and saved together after the lock
                            // filter below.
                            recipesToUpdate.Add(recipe);
                        }
                    }
                    // Runs for every recipe in the loop, concentrates and deferred updates
                    // included, so the pending change entries of the recipe and its related
                    // formulas are cleared before the batch save runs.
                    var relatedRecipeTypedIds = _relatedFormulasHelper.DetermineRelatedFormulas(mainFormula, recipe.GetTypedId(), false)
                        .Select(x => x.Item1)
                        .ToHashSet();  /* determine the recipes, (and the childs ) */
                    mainFormula.SubFormulaChanges.RemoveChanges(relatedRecipeTypedIds);
                }

                // Keeps only recipes locked in the main formula's lock group; see
                // FilterOutRecipesNotHavingALock for the case without a lock group.
                recipesToUpdate = await FilterOutRecipesNotHavingALock(mainFormula, recipesToUpdate);
                await SaveRecipes(mainFormula, recipesToUpdate);
                if (_subRecipeSaveConflicts != null)
                {
                    // Only the batched updates are registered, and RegisterSaved skips ids that
                    // are not positive.
                    RegisterSaved(mainFormula, recipesToUpdate);
                }
            }
            finally
            {
                if (identities.Any())
                {
                    // Recursive pass from the main formula through every recipe constraint, so
                    // each reference to a temporary id anywhere in the tree gets its real id.
                    // Because it sits in finally, this also happens for recipes saved before an
                    // exception.
                    ReplaceIdentities(mainFormula, mainFormula, identities, true);
                }
            }
        }
    }

    /// <summary>
    /// Returns null when the main formula is a Product, when no dimension passes the permission
    /// filter, or when no updatable recipe remains. Otherwise it returns the API results. New and
    /// concentrate recipes are never saved on this path, and no temporary ids are remapped.
    /// </summary>
    private async Task<List<FormulaSaveRecipeDimensionsResult>> SaveIncludedRecipeDimensions(Formula mainFormula, HashSet<Recipe> includedRecipesToSave)
    {
        List<FormulaSaveRecipeDimensionsResult> formulaSaveRecipeDimensionsResults = null;

        if (mainFormula is Product)
        {
            return formulaSaveRecipeDimensionsResults;
        }

        List<Recipe> subRecipes = DetermineSubRecipes(mainFormula, includedRecipesToSave);

        // Deferred query; it is evaluated when the Concat below enumerates it, so recipes whose
        // dimension is new are added even without pending changes.
        var newSubRecipes = subRecipes.Where(x => x.FormulaDimension.IsNew);
        mainFormula.SetChangedSubFormulas(subRecipes.Where(x => x.Id < 0).Select(x => x.GetTypedId()));

        // Distinct removes a recipe that is both changed and has a new dimension, so it is handled
        // once.
        List<Recipe> recipesWithComponentDimensionsToSave = subRecipes
            .Join(mainFormula.SubFormulaChanges.SubRecipesToSave,
                x => x.GetTypedId(),
                x => x,
                (x, y) => x)
            .Concat(newSubRecipes)
            .Distinct()
            .ToList();

        // Keyed by recipe id, while the loop below looks recipes up by FormulaDimension.FormulaId,
        // so each dimension's FormulaId has to equal its recipe's Id.
        Dictionary<int, Recipe> subRecipesToSaveById = recipesWithComponentDimensionsToSave.ToDictionary(x => x.Id);

        List<FormulaDimension> formulaDimensionsOfSubRecipesToSave = recipesWithComponentDimensionsToSave.Select(x => x.FormulaDimension).ToList();

        // The update permission is checked on the dimension objects, not on the recipes
        // themselves.
        List<FormulaDimension> allowedFormulaDimensionsOfSubRecipesToSave = await _securityManager.FilterAllowedDomainObjects(formulaDimensionsOfSubRecipesToSave, EntityPermission.Update);

        // Proceeds only when at least one dimension passed the permission filter.
        if (allowedFormulaDimensionsOfSubRecipesToSave.ToDictionary(x => x.FormulaId).Any())
        {
            /* here we go reverse, to save the last recipe first (this way the next child can have a valid parentId. ) */
            allowedFormulaDimensionsOfSubRecipesToSave.Reverse();

            List<Recipe> updatableSubRecipes = new();

            foreach (FormulaDimension subRecipeDimension in allowedFormulaDimensionsOfSubRecipesToSave)
            {
                Recipe recipe = subRecipesToSaveById[subRecipeDimension.FormulaId];
                bool isNew = (recipe.Id < 0) && recipe.CloneFromId == 0;
                // Only existing, non-concentrate recipes qualify; the recipe-saving path handles
                // new ones.
                if (!recipe.IsConcentrate && !isNew)
                {
                    updatableSubRecipes.Add(recipe);
                }
            }

            // The lock check here uses each dimension's typed id instead of the recipe's.
            updatableSubRecipes = await FilterOutRecipeDimensionsNotHavingALock(mainFormula, updatableSubRecipes);

            formulaSaveRecipeDimensionsResults = await SaveRecipeDimensions(mainFormula, updatableSubRecipes);
        }
    
        return formulaSaveRecipeDimensionsResults;
    }

    /// <summary>
    /// Filters out subrecipes that have already been saved by a parent component within the same request.
    /// Also removes them from the formula's SubFormulaChanges so children are not cascaded.
    /// </summary>
    /// <remarks>
    /// Server-side safety net for shared IncludedSubRecipes cross-component race conditions.
    /// </remarks>
    private List<Recipe> FilterAlreadySavedAndWarn(Formula mainFormula, List<Recipe> subrecipesToSave)
    {
        // An empty list has nothing to check and is returned unchanged.
        if (subrecipesToSave.Count == 0) return subrecipesToSave;

        var conflictingIds = new HashSet<NorrorelTypedId>();
        var componentDomainKey = mainFormula.DomainKey;

        // Only persisted (positive) ids are recorded; temporary negative ids are specific to this
        // formula and cannot collide with another component.
        foreach (var subrecipe in subrecipesToSave.Where(s => s.Id > 0))
        {
            // A true result marks the sub recipe as a conflict and excludes it from this save.
            bool isConflict = _subRecipeSaveConflicts.TryRecord(
                subrecipe.GetTypedId(),
                subrecipe.DomainKey,
                componentDomainKey);
            if (isConflict)
            {
                conflictingIds.Add(subrecipe.GetTypedId());
            }
        }

        // Without conflicts the original list instance is returned.
        if (conflictingIds.Count == 0) return subrecipesToSave;

        // Remove conflicting IDs from SubFormulaChanges so children (components,
        // manufacturing sheets, etc. referencing this subrecipe) are suppressed
        // from the cascade in DetermineRelatedFormulas +
        // DetermineFormulaObjectsToLoadAndSave.
        mainFormula.SubFormulaChanges.RemoveChanges(conflictingIds);

        // The remaining recipes keep their original order, which the reverse save order depends
        // on.
        return subrecipesToSave.Where(s => !conflictingIds.Contains(s.GetTypedId())).ToList();
    }

    /// <summary>
    /// Records that the specified subrecipes (those with a real positive ID) have been saved
    /// as part of the given parent formula component.
    /// </summary>
    private void RegisterSaved(Formula mainFormula, List<Recipe> savedRecipes)
    {
        // Recipes with a non-positive id are skipped.
        foreach (var saved in savedRecipes.Where(x => x.Id > 0))
        {
            _subRecipeSaveConflicts.RegisterSaved(saved.GetTypedId(), mainFormula.DomainKey);
        }
    }

    /// <summary>
    /// Mutates the recipes for transport: clone references become originals, active products become
    /// product masters, and amounts are converted. All recipes are sent in one FormulaSaveRecipes
    /// call. The references are then restored, and ids, audit fields and dimension data from the
    /// response are copied back. An empty list makes no call.
    /// </summary>
    private async Task SaveRecipes(Formula mainFormula, List<Recipe> recipes)
    {
        if (recipes.Any())
        {
            // Null when no included sub formula is a clone; ConvertDuplicateMaterialsToClones then
            // does nothing.
            var typedId2TypedIdDic = ConvertClonesToOriginalMaterials(mainFormula, recipes);

            var replacedActiveProductsList = new List<(Recipe, List<(IHasSetMaterial, int)>, List<(MainMaterialConstraint, int)>)>();
            foreach (Recipe recipe in recipes)
            {
                // The returned reference lists record what was replaced, so that the same objects
                // can be restored after the call.
                var (activeProductReferences, mainMaterialConstraints) = SharedFormulaHelper.ReplaceActiveProductsWithProductMasters(mainFormula, recipe);
                replacedActiveProductsList.Add((recipe, activeProductReferences, mainMaterialConstraints));
            }

            recipes.ForEach(SharedFormulaHelper.ConvertAmount2AmountRecipe);

            _formulaSaveUsedMainMaterialConstraintsHelper.SaveUsedMainMaterialConstraints(mainFormula.MainMaterialConstraints, recipes);

            // The recipes travel serialized as JSON; the new Recipe instance only fills the target
            // argument.
            FunctionResponse response = await _canExecuteApiFunction.ExecuteFunction(ApiFunction.FormulaSaveRecipes,
                new Recipe(),
                new FunctionArgument()
                    .WithJsonObject(recipes)
                    .WithBool(_useRecipeVersions));

            // Restoring before the response is read leaves the in-memory formula showing active
            // products again.
            foreach (var (recipe, activeProductReferences, mainMaterialConstraints) in replacedActiveProductsList)
            {
                SharedFormulaHelper.ReplaceProductMastersWithActiveProducts(recipe, activeProductReferences, mainMaterialConstraints);
            }

            // Must run before response ids are copied onto the recipes, because the mapping is
            // keyed by each recipe's typed id from before the call; a new recipe whose id changes
            // from 0 would no longer be found.
            ConvertDuplicateMaterialsToClones(recipes, typedId2TypedIdDic);

            // Results are matched to recipes by position, so the response must list them in the
            // order sent; First throws when the list runs short.
            var responseList = response.Result.Json.FromJson<List<FormulaSaveRecipesResult>>();
            int index = 0;
            foreach (var x in recipes)
            {
                var recipeResult = responseList.Skip(index++).First();
                x.Id = recipeResult.Id;
                x.CreatedBy = recipeResult.CreatedBy;
                x.CreatedOn = recipeResult.CreatedOn;
                x.ModifiedBy = recipeResult.ModifiedBy;
                x.ModifiedOn = recipeResult.ModifiedOn;
                x.Ts = recipeResult.Ts;
                // Dimension fields are copied only when the result carries a dimension id.
                if (x.FormulaDimension != null)
                {
                    if (recipeResult.IdRecipeDimension != null)
                    {
                        x.FormulaDimension.Id = recipeResult.IdRecipeDimension.Value;
                        x.FormulaDimension.CreatedBy = recipeResult.CreatedByRecipeDimension;
                        x.FormulaDimension.CreatedOn = recipeResult.CreatedOnRecipeDimension.Value;
                        x.FormulaDimension.ModifiedBy = recipeResult.ModifiedByRecipeDimension;
                        x.FormulaDimension.ModifiedOn = recipeResult.ModifiedOnRecipeDimension.Value;
                        x.FormulaDimension.Ts = recipeResult.TsRecipeDimension;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Mirrors SaveRecipes with FormulaSaveRecipeDimensions. Only the dimension objects receive
    /// response data, and the deserialized results are also returned to the caller.
    /// </summary>
    private async Task<List<FormulaSaveRecipeDimensionsResult>> SaveRecipeDimensions(Formula mainFormula, List<Recipe> recipes)
    {
        List<FormulaSaveRecipeDimensionsResult> formulaSaveRecipeDimensionsResults = null;

        if (recipes.Any())
        {
            var typedId2TypedIdDic = ConvertClonesToOriginalMaterials(mainFormula, recipes);

            var replacedActiveProductsList = new List<(Recipe, List<(IHasSetMaterial, int)>, List<(MainMaterialConstraint, int)>)>();
            foreach (Recipe recipe in recipes)
            {
                var (activeProductReferences, mainMaterialConstraints) = SharedFormulaHelper.ReplaceActiveProductsWithProductMasters(mainFormula, recipe);
                replacedActiveProductsList.Add((recipe, activeProductReferences, mainMaterialConstraints));
            }

            recipes.ForEach(SharedFormulaHelper.ConvertAmount2AmountRecipe);

            _formulaSaveUsedMainMaterialConstraintsHelper.SaveUsedMainMaterialConstraints(mainFormula.MainMaterialConstraints, recipes);

            FunctionResponse response = await _canExecuteApiFunction.ExecuteFunction(ApiFunction.FormulaSaveRecipeDimensions,
                new Recipe(),
                new FunctionArgument()
                    .WithJsonObject(recipes));

            foreach (var (recipe, activeProductReferences, mainMaterialConstraints) in replacedActiveProductsList)
            {
                SharedFormulaHelper.ReplaceProductMastersWithActiveProducts(recipe, activeProductReferences, mainMaterialConstraints);
            }

            ConvertDuplicateMaterialsToClones(recipes, typedId2TypedIdDic);

            formulaSaveRecipeDimensionsResults = response.Result.Json.FromJson<List<FormulaSaveRecipeDimensionsResult>>();
            int index = 0;

            foreach (Recipe subFormula in recipes)
            {
                // Matched by position as in SaveRecipes: the i-th result belongs to the i-th
                // recipe sent.
                var subRecipeDimensionResult = formulaSaveRecipeDimensionsResults.Skip(index++).First();
                if (subFormula.FormulaDimension != null)
                {
                    subFormula.FormulaDimension.Id = subRecipeDimensionResult.Id;
                    subFormula.FormulaDimension.CreatedBy = subRecipeDimensionResult.CreatedBy;
                    subFormula.FormulaDimension.CreatedOn = subRecipeDimensionResult.CreatedOn;
                    subFormula.FormulaDimension.ModifiedBy = subRecipeDimensionResult.ModifiedBy;
                    subFormula.FormulaDimension.ModifiedOn = subRecipeDimensionResult.ModifiedOn;
                    subFormula.FormulaDimension.Ts = subRecipeDimensionResult.Ts;
                }
            }
        }

        return formulaSaveRecipeDimensionsResults;
    }

    /// <summary>
    /// For each recipe, finds the materials that point to cloned included sub formulas and records
    /// a mapping from the clone source's typed id to the clone's typed id. It then rewrites the
    /// recipe through ConvertCloneToOriginalFormula. For example, clone id 77 with CloneFromId 40
    /// yields the pair (typed id of 40, typed id of 77).
    /// </summary>
    private Dictionary<NorrorelTypedId, List<MaterialTypedIdMapping>> ConvertClonesToOriginalMaterials(Formula mainFormula, List<Recipe> recipes)
    {
        List<RecipeBase> clonedSubRecipes = mainFormula.IncludedSubFormulas.Where(x => x.CloneFromId != 0).ToList();
        if (clonedSubRecipes.Any())
        {
            // typedId2TypedIdDic: key=TypedId of recipe onto which many clones are used
            // values=TypedId of the subrecipe to original (before application of clone)
            var typedId2TypedIdDic = new Dictionary<NorrorelTypedId, List<MaterialTypedIdMapping>>();
            foreach (Recipe recipe in recipes)
            {
                List<MaterialTypedIdMapping> typedId2TypedId = new List<MaterialTypedIdMapping>();
                // Every recipe gets an entry, even an empty one, because the reverse conversion
                // looks each recipe up by typed id.
                typedId2TypedIdDic.Add(recipe.GetTypedId(), typedId2TypedId);

                // Union removes a material that appears both as a constraint and in the
                // composition.
                var clonedMaterialTypedIds = recipe.MaterialConstraints.Select(x => x.MaterialTypedId)
                    .Union(recipe.Composition.Select(x => x.MaterialTypedId));

                clonedMaterialTypedIds.Join(clonedSubRecipes,
                        x => x,
                        x => x.GetTypedId(),
                        (materialConstraint, include) => include)
                    .ForEach(x =>
                    {
                        // The id is swapped to CloneFromId just long enough to build the source's
                        // typed id, then put back, so the clone object itself is left unchanged.
                        int id = x.Id;
                        NorrorelTypedId typedId = x.GetTypedId();
                        x.Id = x.CloneFromId;
                        typedId2TypedId.Add(new MaterialTypedIdMapping(x.GetTypedId(), typedId));
                        x.Id = id;
                    });

                RelatedFormulasHelper.ConvertCloneToOriginalFormula(recipe, typedId2TypedId);
            }

            return typedId2TypedIdDic;
        }

        return null;
    }


    /// <summary>
    /// Reverses ConvertClonesToOriginalMaterials using the same per-recipe mappings; a null or
    /// empty dictionary means nothing was converted.
    /// </summary>
    private void ConvertDuplicateMaterialsToClones(List<Recipe> recipes, Dictionary<NorrorelTypedId, List<MaterialTypedIdMapping>> typedId2TypedIdDic)
    {
        // converting back duplicate materials to clones
        if (!typedId2TypedIdDic.IsNullOrEmpty())
        {
            foreach (Recipe recipe in recipes)
            {
                RelatedFormulasHelper.ConvertFormulaToClone(recipe, typedId2TypedIdDic[recipe.GetTypedId()]);
            }
        }
    }

    /// <summary>
    /// Collected into a set so that a sub recipe used in several places is listed once.
    /// </summary>
    private List<Recipe> DetermineSubRecipes(Formula mainFormula, HashSet<Recipe> subRecipeFilter)
    {
        var recipesToSave = new HashSet<Recipe>();

        /* determine all the child recipes. */
        DetermineSubRecipes(mainFormula, mainFormula, recipesToSave, subRecipeFilter);

        return recipesToSave.ToList();
    }

    /// <summary>
    /// Follows recipe-based materials in both constraints and composition, skipping products and
    /// product masters. While a filter is active, non-matching recipes are not added but are still
    /// searched, so deeper matches are found. Once a recipe matches, its subtree is searched
    /// without the filter. Clones are not added, but their children are visited.
    /// </summary>
    private void DetermineSubRecipes(Formula mainFormula, Formula formula, HashSet<Recipe> recipesToSave, HashSet<Recipe> subRecipeFilter)
    {
        IEnumerable<NorrorelTypedId> subRecipeTypedIdsOfFormula = formula.MaterialConstraints.Where(x => x.IsRecipeBase && !x.IsProduct && !x.IsProductMaster)
            .Select(x => x.MaterialTypedId)
            .Union(formula.Composition.Where(x => x.IsRecipeBase && !x.IsProduct && !x.IsProductMaster)
                .Select(x => x.MaterialTypedId));

        foreach (var subFormulaTypedId in subRecipeTypedIdsOfFormula)
        {
            // find subrecipe by TypedId, not by DomainKey, because DomainKeys of recipes are not globally unique
            var subRecipe = mainFormula.GetSubFormula(subFormulaTypedId) as Recipe;
            var subFilter = subRecipeFilter;
            if (subRecipeFilter == null || subRecipeFilter.Contains(subRecipe))
            {
                if (subRecipe.CloneFromId == 0)
                {
                    recipesToSave.Add(subRecipe);
                }
                subFilter = null; // recursive call has no top-level recipe filter
            }
            DetermineSubRecipes(mainFormula, subRecipe, recipesToSave, subFilter);
        }
    }

    /// <summary>
    /// Replaces temporary negative ids with the mapped real ids in recipe constraints, recipe
    /// compositions and main material constraint FormulaIds. For example, with {-3: 1250}, a
    /// constraint id of -3 becomes 1250. When recursive, it descends only through recipe-based
    /// material constraints, not through composition.
    /// </summary>
    private void ReplaceIdentities(Formula mainFormula, Formula formula, Dictionary<int, int> identities, bool recursive)
    {
        foreach (var materialConstraint in formula.MaterialConstraints)
        {
            if (materialConstraint.IsRecipeBase) /* Only recipes have children. */
            {
                if (materialConstraint.Id < 0 && identities.ContainsKey(materialConstraint.Id))
                {
                    materialConstraint.Id = identities[materialConstraint.Id];
                }
                if (recursive)
                {
                    var subFormula = mainFormula.GetSubFormula(materialConstraint.MaterialTypedId);
                    ReplaceIdentities(mainFormula, subFormula, identities, recursive);
                }
            }
        }
        formula.MaterialConstraints.ClearDomainKeyMap(); /* the domainkey could be -1000 # -1, and has to be recalculated (for saving the constraints). */

        /* compositions */
        foreach (var composition in formula.Composition)
        {
            if (composition.IsRecipeBase && composition.Id < 0 && identities.ContainsKey(composition.Id))
            {
                composition.Id = identities[composition.Id];
            }
        }
        formula.Composition.ClearDomainKeyMap(); /* the domainkey could be -1000 # -1, and has to be recalculated (for saving the constraints). */

        /* main material constraints */
        foreach (var mainMaterialConstraint in formula.MainMaterialConstraints)
        {
            if (mainMaterialConstraint.FormulaId < 0 && identities.ContainsKey(mainMaterialConstraint.FormulaId))
            {
                mainMaterialConstraint.FormulaId = identities[mainMaterialConstraint.FormulaId];
            }
        }
        formula.MainMaterialConstraints.ClearDomainKeyMap(); /* the domainkey could be -1000 # -1, and has to be recalculated (for saving the constraints). */

    }

    /// <summary>
    /// Without a lock group on the main formula, it logs the fact and keeps only recipes that are
    /// not fixed includes. Otherwise it fetches the lock group, drops and logs recipes whose typed
    /// id has no lock, and returns the locked remainder. An empty input returns at once without an
    /// API call.
    /// </summary>
    private async Task<List<Recipe>> FilterOutRecipesNotHavingALock(Formula mainFormula, List<Recipe> recipesToUpdate)
    {
        if (!recipesToUpdate.Any())
        {
            return recipesToUpdate;
        }

        int? lockGroupId = mainFormula.EntityLockGroupId;
        if (!lockGroupId.HasValue)
        {
            string savingFormulaStr = string.Join(" | ", recipesToUpdate.Select(x => x.GetTypedId()));
            LogException($"Checking the entity lock for the sub recipes is not possible. Trying to save sub recipes for '{mainFormula.GetTypedId()}'. Sub recipes: '{savingFormulaStr}'");
            return recipesToUpdate.Where(r => !r.IsFixedInc).ToList();
        }

        // The new User instance only fills the target argument; the lock group id travels in the
        // arguments.
        var response = await _canExecuteApiFunction.ExecuteFunction(ApiFunction.GetEntityLockGroup,
                    new User(),
                    new GetEntityLockGroupArgs(lockGroupId.Value));
        EntityLockGroup activeLockGroup = response.Result.Json.FromJson<EntityLockGroup>();
        HashSet<NorrorelTypedId> lockedEntityIds = activeLockGroup.Locks.Select(x => x.EntityTypedId).ToHashSet();
        List<Recipe> recipesWithoutLock = recipesToUpdate.Where(x => !lockedEntityIds.Contains(x.GetTypedId())).ToList();
        if (recipesWithoutLock.Any())
        {
            string notSavingFormulaStr = string.Join(" | ", recipesWithoutLock.Select(x => x.GetTypedId()));
            LogException($"Some sub recipes that need to be saved are not locked. Following sub recipes will not be saved. Trying to save sub recipes for '{mainFormula.GetTypedId()}'. Not saved sub recipes: '{notSavingFormulaStr}'");
            return recipesToUpdate.Where(x => lockedEntityIds.Contains(x.GetTypedId())).ToList();
        }
        return recipesToUpdate;
    }

    /// <summary>
    /// Same rules as FilterOutRecipesNotHavingALock, except that the lock is looked up by each
    /// recipe's dimension typed id. The log message still lists recipe typed ids.
    /// </summary>
    private async Task<List<Recipe>> FilterOutRecipeDimensionsNotHavingALock(Formula mainFormula, List<Recipe> recipesToUpdate)
    {
        if (!recipesToUpdate.Any())
        {
            return recipesToUpdate;
        }

        int? lockGroupId = mainFormula.EntityLockGroupId;
        if (!lockGroupId.HasValue)
        {
            string savingFormulaStr = string.Join(" | ", recipesToUpdate.Select(x => x.GetTypedId()));
            LogException($"Checking the entity lock for the sub recipe dimensions is not possible. Trying to save sub recipe dimensions for '{mainFormula.GetTypedId()}'. Sub recipes for which dimensions needed to be saved: '{savingFormulaStr}'");
            return recipesToUpdate.Where(r => !r.IsFixedInc).ToList();
        }

        var response = await _canExecuteApiFunction.ExecuteFunction(ApiFunction.GetEntityLockGroup,
                    new User(),
                    new GetEntityLockGroupArgs(lockGroupId.Value));
        EntityLockGroup activeLockGroup = response.Result.Json.FromJson<EntityLockGroup>();
        HashSet<NorrorelTypedId> lockedEntityIds = activeLockGroup.Locks.Select(x => x.EntityTypedId).ToHashSet();
        List<Recipe> recipesWithoutLock = recipesToUpdate.Where(x => !lockedEntityIds.Contains(x.FormulaDimension.GetTypedId())).ToList();
        if (recipesWithoutLock.Any())
        {
            string notSavingFormulaStr = string.Join(" | ", recipesWithoutLock.Select(x => x.GetTypedId()));
            LogException($"Some dimensions of the sub recipes that need to be saved are not locked. Following sub recipe dimensions will not be saved. Trying to save dimensions of the sub recipes for '{mainFormula.GetTypedId()}'. Not saved dimensions of the sub recipes: '{notSavingFormulaStr}'");
            return recipesToUpdate.Where(x => lockedEntityIds.Contains(x.FormulaDimension.GetTypedId())).ToList();
        }
        return recipesToUpdate;
    }

    /// <summary>
    /// Only tracks the exception; nothing is thrown, so callers continue with the filtered list.
    /// </summary>
    private static void LogException(string message)
    {
        NorrorelTracker.TrackException(new Exception("FormulaSaveIncludedSubRecipesHelper: " + message));
    }
}
