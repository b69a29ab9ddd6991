/*
 * Prepares and saves a batch "replace material" change across many recipes at once.
 * GetRecipeCompositionRows turns the shared state's composition rows into source-to-target
 * replacement pairs per recipe and fetches the recipes. It then repoints their constraints,
 * material lists and scrap values at the target materials, recalculates amounts, applies the
 * user's visual constraint values and builds the grid rows. Later grid edits go through
 * SetMaterialConstraintType, SetFormulaCompositionValue and SetMaterialConstraintValue, which
 * change the recipes held in RecipesLocalCache, so GetRecipeCompositionRows must run before any of
 * them. SaveChanges takes every recipe with at least one row whose result is not NoAction and
 * rewrites its composition according to the chosen action. It recalculates each recipe and sends
 * them to the save API function in chunks of 100.
 */
using Norrorel.Framework.ApiClient;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.SharedFunctions;
using Norrorel.Framework.UserSettings;
using AutoMapper;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.BatchProcessing.FormulaChangeComposition;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.Formulas.ConsolidatedCompositions;
using Bestmix.Business.Helpers.Formulas.PushPull;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.BatchProcessing.ChangeComposition.Recipe;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using CsvHelper;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.ChangeCompositionBatchProcessing;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.ChangeComposition;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Business;

namespace Bestmix.Frontend.ViewModels.Helpers.BatchProcessingPerf.ChangeComposition.RecipeComposition;

/// <summary>
/// Holds per-recipe state between the row-building call and the later edit and save calls, so one
/// instance serves one batch run; every public method except GetRecipeCompositionRows reads the
/// caches that call fills.
/// </summary>
public class BatchProcessingRecipeReplaceCompositionHelper
{
    #region private variables
    /// <summary>
    /// Built once in the constructor and handed to every helper below, so all of them work on the
    /// same context, caches and API access.
    /// </summary>
    private readonly BestmixSharedBusinessServices _bestmixSharedBusinessServices;
    private readonly FormulaUpdateIncludedSubRecipesHelper _updateIncludedSubRecipesHelper;
    private readonly FormulaPushPullFrameworkCacheHelper _formulaPushPullFrameworkCacheHelper;
    private readonly FormulaHelper _formulaHelper;
    private readonly FormulaCalculateCompositionAmountsHelper _calculateCompositionAmountsHelper;
    /// <summary>
    /// Cast to the concrete class in the constructor, so passing another
    /// IFormulaChangeCompositionSharedState implementation throws InvalidCastException there; it
    /// supplies CompositionRows, ActionName, ReplaceToNewVersion and ReplaceDeclaration.
    /// </summary>
    private readonly SharedBatchProcessingFormulaComposition _sharedState;
    private readonly IUserSettingsService _userSettingsService;
    /// <summary>
    /// Read once from application settings; when true, replacements by a recipe are tracked with
    /// their formula master guid so a recipe is never given a version of itself as a material.
    /// </summary>
    private readonly bool _useRecipeVersions;
    #endregion

    #region dependency objects
    /// <summary>
    /// Created on the first GetRecipeCompositionRows call through ??= and reused for later calls;
    /// MaterialConstraintFactor passes it to the display helper, so factor calculations need that
    /// call to have run.
    /// </summary>
    private UnitConverterComposition? _unitConverterComposition;
    private UnitConverterNutrient? _unitConverterNutrient;
    /// <summary>
    /// Assigned in GetRecipeCompositionRows; keyed by customer id, where the entries under -1 are
    /// allowed for every recipe and the entries under a recipe's own CustomerId are added on top of
    /// them.
    /// </summary>
    private ILookup<int, NorrorelTypedId> _selectedMaterialsByCustomerLookup = null!;
    #endregion
    #region private caches
    #region static caches
    /// <summary>
    /// Recipe id to the fetched and already modified recipe; the edit methods and SaveChanges look
    /// recipes up here, so edits change the same objects that are later saved.
    /// </summary>
    private Dictionary<int, Recipe> RecipesLocalCache { get; set; }
    /// <summary>
    /// For each recipe id, the source-to-target pairs; every recipe starts with one pair per
    /// composition row, and ReplaceMaterialConstraints removes pairs whose source has no material
    /// constraint in that recipe.
    /// </summary>
    private Dictionary<int, List<ReplaceMaterialChanges>> MaterialsTypedIdsByRecipeId { get; set; }
    /// <summary>
    /// For each recipe id, the target constraints gathered in ReplaceMaterialConstraints (existing
    /// targets, repointed sources or clones); the row builder reads them to show the replacement
    /// constraints.
    /// </summary>
    private Dictionary<int,MaterialConstraintCollection> MaterialConstraintsByRecipeId { get; set; }
    /// <summary>
    /// Only filled when recipe versions are in use: replacement recipe typed id to its formula
    /// master guid, used to detect that a target is a version of the recipe being changed.
    /// </summary>
    private Dictionary<NorrorelTypedId, Guid> ReplacementRecipeTypedIdsWithFormulaMasterGuid { get; set; }
    /// <summary>
    /// The rows returned by the last GetRecipeCompositionRows call; SaveChanges reads
    /// ValuesByRecipesRows from it to decide which recipes to save.
    /// </summary>
    private BatchProcessingRecipeChangeCompositionRows BatchProcessingRecipeChangeCompositionRows { get; set; }

    /// <summary>
    /// Filled only for replace-on-top and replace-as-part actions; for other actions it keeps its
    /// earlier content, initially empty, and SaveChanges sends the entries of each chunk's recipes.
    /// </summary>
    private Dictionary<int, double> EvaporationFactorsByRecipe { get; set; } = new Dictionary<int, double>();
    #endregion
    #endregion

    #region constructor
    /// <summary>
    /// Builds every helper from one BestmixSharedBusinessServices wrapper and starts the per-recipe
    /// caches empty.
    /// </summary>
    public BatchProcessingRecipeReplaceCompositionHelper(ISharedBusinessServices sharedBusinessServices, IFormulaChangeCompositionSharedState sharedState, IUserSettingsService userSettingsService)
    {
        _userSettingsService = userSettingsService;
        _sharedState = (SharedBatchProcessingFormulaComposition)sharedState;
        _bestmixSharedBusinessServices = new BestmixSharedBusinessServices(sharedBusinessServices);
        _calculateCompositionAmountsHelper = new FormulaCalculateCompositionAmountsHelper(_bestmixSharedBusinessServices);
        _formulaHelper = new FormulaHelper(_bestmixSharedBusinessServices);
        _updateIncludedSubRecipesHelper = new FormulaUpdateIncludedSubRecipesHelper(_bestmixSharedBusinessServices);
        _formulaPushPullFrameworkCacheHelper = new FormulaPushPullFrameworkCacheHelper(_bestmixSharedBusinessServices);
        _useRecipeVersions = _bestmixSharedBusinessServices.ApplicationSettings.UseRecipeVersions;
        RecipesLocalCache = new Dictionary<int, Recipe>();
        MaterialsTypedIdsByRecipeId = new Dictionary<int, List<ReplaceMaterialChanges>>();
        MaterialConstraintsByRecipeId = new Dictionary<int, MaterialConstraintCollection>();
        ReplacementRecipeTypedIdsWithFormulaMasterGuid = new Dictionary<NorrorelTypedId, Guid>();
    }
    #endregion

    #region public methods
    /// <summary>
    /// Main entry: builds the replacement pairs, fetches recipes, applies the replacement to them
    /// in memory, copies the user's visual constraint values onto the target constraints and
    /// returns the grid rows; the two translated enum helpers are only passed on to the row
    /// builder.
    /// </summary>
    public async Task<BatchProcessingRecipeChangeCompositionRows> GetRecipeCompositionRows(List<ListRecipe> listRecipes, FormulaTranslatedEnumHelper formulaTranslatedEnumHelper, FormulaTranslatedEnumHelper formulaTranslatedInPercentEnumHelper)
    {
        // Every call starts from fresh caches, so calling it again for another selection discards
        // the recipes and edits of the previous call.
        RecipesLocalCache.Clear();
        // The converters are built on the first call only and kept for later calls and for the
        // constraint factor methods.
        _unitConverterComposition ??= await UnitConverterFactory.BuildUnitCompositionConverter(_bestmixSharedBusinessServices);
        _unitConverterNutrient ??= await UnitConverterFactory.BuildUnitNutrientConverter(_bestmixSharedBusinessServices);
        // List data structures for further operations
        MaterialsTypedIdsByRecipeId.Clear();
        MaterialConstraintsByRecipeId.Clear();
        ReplacementRecipeTypedIdsWithFormulaMasterGuid.Clear();

        // Each composition row yields one pair per selected recipe, so every recipe starts with
        // the same list; with 2 rows and 3 recipes, each of the 3 lists holds 2 pairs.
        _sharedState.CompositionRows.ForEach(x =>
        {
            // When replacing by a product master, the target is the product with
            // ReplaceWithProductId; otherwise it is ReplaceWithMaterialTypedId as given.
            var materialTypedId = x.ReplaceByMaterialTypeName== BestmixDomainType.ProductMaster.Name ? NorrorelTypedId.Create(BestmixDomainType.Product, x.ReplaceWithProductId) : x.ReplaceWithMaterialTypedId;
            foreach (var listRecipe in listRecipes)
            {
                // The list is created on first use with capacity equal to the number of
                // composition rows, because each row adds exactly one entry per recipe.
                MaterialsTypedIdsByRecipeId.GetOrAddValueForKey(listRecipe.Id, () => new(_sharedState.CompositionRows.Count))
                    .Add(new ReplaceMaterialChanges(x.MaterialTypedId, materialTypedId, false, false, x.ReplaceWithAsActiveProduct));
            }
            // Dictionary.Add throws ArgumentException if two composition rows replace by the same
            // recipe, and the null-forgiving Value expects every recipe row to carry a formula
            // master guid.
            if (_useRecipeVersions && x.ReplaceByMaterialTypeName==BestmixDomainType.Recipe.Name)
            {
                ReplacementRecipeTypedIdsWithFormulaMasterGuid.Add(materialTypedId, x.ReplaceWithFormulaMasterGuid!.Value);
            }
        });

        // All target ids of all recipes go in, with repeats for every recipe; besides the recipes,
        // this returns the customer lookup used to filter targets per recipe.
        var (recipes, selectedMaterialsByCustomerLookup) = await RecipeChangeCompositionDataHelper.PrepareAndFetchData(MaterialsTypedIdsByRecipeId.SelectMany(x => x.Value).Select(y=>y.TargetMaterialTypedId).ToList(), listRecipes, _bestmixSharedBusinessServices,  _formulaHelper, _updateIncludedSubRecipesHelper, _calculateCompositionAmountsHelper); // recipes are possibly returned a different order than the listRecipes
        _selectedMaterialsByCustomerLookup = selectedMaterialsByCustomerLookup;
        // The evaporation factor of each fetched recipe is captured here, before any replacement,
        // and is later sent with the save call for the recipes of each chunk.
        if (BestmixBatchProcessingReplaceMaterialsActions.IsReplaceOnTopOrReplaceAsPart(_sharedState.ActionName))
        {
            EvaporationFactorsByRecipe = recipes.ToDictionary(r => r.Id, r => r.EvaporationFactor);
        }

        // For this action TotalWeight is reset to the absolute amount total of the recipe as
        // fetched, before any material is replaced.
        if (_sharedState.ActionName == BestmixBatchProcessingReplaceMaterialsActions.ReplaceOnTopTotalWeightIsAdjusted.Name)
        {
            foreach (var recipe in recipes)
            {
                recipe.TotalWeight = _calculateCompositionAmountsHelper.CalculateAmountAbsoluteTotal(recipe,recipe);
            }
        }
        // Changes the recipes in place; it repoints source constraints to target ids, which the
        // constraint lookup by target id in the loop below relies on.
        await ReplaceMaterialsFromRecipes(recipes);
        
        // ToDictionary throws if the fetch returned the same recipe id twice; the edit methods and
        // SaveChanges find recipes by id here.
        RecipesLocalCache = recipes.ToDictionary(r=>r.Id);
        foreach (var recipe in recipes)
        {
            // For every recipe and composition row, the visual values the user entered on the row
            // overwrite the target constraint; only non-null visual fields are copied, while Use
            // is always copied.
            foreach (var changedMaterialRow in _sharedState.CompositionRows)
            {
                var materialTypedIdToRow = changedMaterialRow.ReplaceByMaterialTypeName== BestmixDomainType.ProductMaster.Name ? NorrorelTypedId.Create(BestmixDomainType.Product, changedMaterialRow.ReplaceWithProductId) : changedMaterialRow.ReplaceWithMaterialTypedId;
                // Returns null when the recipe has no constraint for the target, for example when
                // the pair was filtered out for the recipe's customer; such rows are skipped.
                var materialConstraint = recipe.MaterialConstraints.Find(materialTypedIdToRow);
                if (materialConstraint != null)
                {
                    // The base value is the visual value divided by this multiplier; with a
                    // multiplier of 100 a VisualMinimum of 5 gives a Minimum of 0.05.
                    var visualMultiplier = MaterialConstraintFactorApplied100(recipe, materialConstraint.ConstraintType);
                    if (changedMaterialRow.MaterialConstraint.VisualMinimum != null)
                    {
                        materialConstraint.VisualMinimum = changedMaterialRow.MaterialConstraint.VisualMinimum;
                        materialConstraint.Minimum = changedMaterialRow.MaterialConstraint.VisualMinimum / visualMultiplier;
                    }

                    if (changedMaterialRow.MaterialConstraint.VisualMaximum != null)
                    {
                        materialConstraint.VisualMaximum = changedMaterialRow.MaterialConstraint.VisualMaximum;
                        materialConstraint.Maximum = changedMaterialRow.MaterialConstraint.VisualMaximum / visualMultiplier;
                    }

                    if (changedMaterialRow.MaterialConstraint.VisualLowerLimit != null)
                    {
                        materialConstraint.VisualLowerLimit = changedMaterialRow.MaterialConstraint.VisualLowerLimit;
                        materialConstraint.LowerLimit = changedMaterialRow.MaterialConstraint.VisualLowerLimit / visualMultiplier;
                    }

                    if (changedMaterialRow.MaterialConstraint.VisualUpperLimit != null)
                    {
                        materialConstraint.VisualUpperLimit = changedMaterialRow.MaterialConstraint.VisualUpperLimit;
                        materialConstraint.UpperLimit = changedMaterialRow.MaterialConstraint.VisualUpperLimit / visualMultiplier;
                    }

                    materialConstraint.Use = changedMaterialRow.MaterialConstraint.Use;
                }
            }
        }

        // When replacing into a new version, each fetched recipe takes the version of its list
        // entry; the dictionary indexer throws KeyNotFoundException if a fetched id is not in
        // listRecipes.
        if (_sharedState.ReplaceToNewVersion)
        {
            var listRecipeById = listRecipes.ToDictionary(x => x.Id,x=>x);
            recipes.ForEach(x =>
            {
                x.Version = listRecipeById[x.Id].Version;
            });
        }
       
        // Receives the pairs as pruned by ReplaceMaterialConstraints and the collected target
        // constraints; the result is kept for SaveChanges.
        BatchProcessingRecipeChangeCompositionRows = 
            RecipeChangeCompositionRowBuilder.BuildMaterialRows(MaterialsTypedIdsByRecipeId, MaterialConstraintsByRecipeId, recipes, 
            formulaTranslatedEnumHelper, formulaTranslatedInPercentEnumHelper, _bestmixSharedBusinessServices, 
                _sharedState.ActionName, _useRecipeVersions, _sharedState.CompositionRows
                );
        return BatchProcessingRecipeChangeCompositionRows;
    }
    /// <summary>
    /// For each recipe, filters the pairs that apply, replaces the constraints, repoints the other
    /// per-material lists, cleans up and recalculates, then reconciles the composition entries of
    /// the targets.
    /// </summary>
    private async Task ReplaceMaterialsFromRecipes(List<Recipe> recipes)
    {
        // Shared by all recipes of this call and passed to ReplaceMaterialConstraints, where
        // entries are fetched or created per set of selected target ids and recipe.
        var consolidatedCompositionCache = new ConsolidatedCompositionCache();
        // Keyed by source material; ToDictionary throws ArgumentException if two composition rows
        // name the same source material.
        var sharedStateCompositionRowsByMaterialTypedId = _sharedState.CompositionRows.ToDictionary(x => x.MaterialTypedId);
        foreach (var recipe in recipes)
        {
            // A local copy of the reference; reassigning it below does not change the stored list,
            // but both hold the same pair objects.
            var materialsTypedIdsPossibleToReplace = MaterialsTypedIdsByRecipeId[recipe.Id];
            // The ILookup indexer returns an empty sequence for a missing key, so a recipe without
            // customer-specific selections only gets the -1 entries.
            var materialTypedIdsFilteredForCustomer = _selectedMaterialsByCustomerLookup[-1].ToList();
            if (recipe.CustomerId != -1)
            {
                materialTypedIdsFilteredForCustomer =
                    materialTypedIdsFilteredForCustomer.Concat(_selectedMaterialsByCustomerLookup[recipe.CustomerId]).ToList();
            }
            // Keeps a pair only when its source is in the recipe's composition and its target is
            // allowed for the recipe's customer; a target selected only for customer 7 is dropped
            // for a recipe of customer 3.
            materialsTypedIdsPossibleToReplace =
                materialsTypedIdsPossibleToReplace.Where(x => 
                    recipe.Composition.Any(y=>y.MaterialTypedId==x.SourceMaterialTypedId) && materialTypedIdsFilteredForCustomer.Contains(x.TargetMaterialTypedId)
                ).ToList();

            // Runs before the lists below are repointed and before the recalculation, working only
            // on the customer-filtered pairs of this recipe.
            await ReplaceMaterialConstraints(recipe, materialsTypedIdsPossibleToReplace, consolidatedCompositionCache);
#pragma warning disable CS0618
            // InternalMaterialConstraints
            if (recipe.InternalMaterialConstraints != null)
            {
                // Unlike the constraint step above, this and the following list blocks match every
                // composition row by source id, independent of the customer filter, and act only
                // on rows with MaterialType set.
                foreach(var internalMaterialConstraint in recipe.InternalMaterialConstraints)
                {
                    // Iterates a copy because a numerator is removed when the target is already
                    // among the numerators; otherwise the numerator is repointed to the target id
                    // and type.
                    foreach(var numeratorConstraint in internalMaterialConstraint.Constraints.NumeratorConstraints.ToList())
                    {
                        var materialRow = sharedStateCompositionRowsByMaterialTypedId.GetValueOrDefault(numeratorConstraint.MaterialTypedId);
                        if (materialRow?.MaterialType != null)
                        {
                            if (internalMaterialConstraint.Constraints.NumeratorConstraints.FirstOrDefault(x => x.MaterialTypedId == materialRow.ReplaceWithMaterialTypedId) !=
                                null)
                            {
                                internalMaterialConstraint.Constraints.NumeratorConstraints.Remove(numeratorConstraint);
                            }
                            else
                            {
                                numeratorConstraint.Id = materialRow.ReplaceWithMaterialTypedId.Id;
                                numeratorConstraint.MaterialTypeName =
                                    materialRow.ReplaceWithMaterialTypedId.DomainTypeName;
                            }
                        }
                    }
                }
            }
#pragma warning restore CS0618
            // MainMaterialConstraints
            if (recipe.MainMaterialConstraints != null)
            {
                // Same rule as for the numerators: a duplicate target entry is avoided by removing
                // the source entry, otherwise the source entry is repointed; the ToList copy
                // allows removal during the loop.
                foreach (var mainMaterialConstraint in recipe.MainMaterialConstraints.ToList())
                {
                    var materialRow = sharedStateCompositionRowsByMaterialTypedId.GetValueOrDefault(mainMaterialConstraint.MaterialTypedId);
                    if (materialRow?.MaterialType != null)
                    {
                        if (recipe.MainMaterialConstraints.FirstOrDefault(x =>
                                x.MaterialTypedId == materialRow.ReplaceWithMaterialTypedId) !=
                            null)
                        {
                            recipe.MainMaterialConstraints.Remove(mainMaterialConstraint);
                        }
                        else
                        {
                            mainMaterialConstraint.Id = materialRow.ReplaceWithMaterialTypedId.Id;
                            mainMaterialConstraint.MaterialTypeName =
                                materialRow.ReplaceWithMaterialTypedId.DomainTypeName;
                        }
                    }
                }
            }
#pragma warning disable CS0618
            if (recipe.FormulaMaterialInfos != null)
            {
                // Same remove-or-repoint rule for the material info entries, iterating a copy so
                // removal is possible.
                foreach (var materialInfo in recipe.FormulaMaterialInfos.ToList())
                {
                    var materialRow = sharedStateCompositionRowsByMaterialTypedId.GetValueOrDefault(materialInfo.MaterialTypedId);
                    if (materialRow?.MaterialType != null)
                    {
                        if (recipe.FormulaMaterialInfos.FirstOrDefault(x =>
                                x.MaterialTypedId == materialRow.ReplaceWithMaterialTypedId) !=
                            null)
                        {
                            recipe.FormulaMaterialInfos.Remove(materialInfo);
                        }
                        else
                        {
                            materialInfo.Id = materialRow.ReplaceWithMaterialTypedId.Id;
                            materialInfo.MaterialTypeName =
                                materialRow.ReplaceWithMaterialTypedId.DomainTypeName;
                        }
                    }
                }
            }
#pragma warning restore CS0618
            // consolidateMaterialConstraints
            if (recipe.ConsolidatedMaterialConstraints != null)
            {
                // Same remove-or-repoint rule for the consolidated constraints.
                foreach (var consolidatedMaterialConstraint in recipe.ConsolidatedMaterialConstraints
                             .ToList())
                {
                    var materialRow = sharedStateCompositionRowsByMaterialTypedId.GetValueOrDefault(consolidatedMaterialConstraint.MaterialTypedId);
                    if (materialRow?.MaterialType != null)
                    {
                        if (recipe.ConsolidatedMaterialConstraints.FirstOrDefault(x =>
                                x.MaterialTypedId == materialRow.ReplaceWithMaterialTypedId) !=
                            null)
                        {
                            recipe.ConsolidatedMaterialConstraints.Remove(consolidatedMaterialConstraint);
                        }
                        else
                        {
                            consolidatedMaterialConstraint.Id = materialRow.ReplaceWithMaterialTypedId.Id;
                            consolidatedMaterialConstraint.MaterialTypeName =
                                materialRow.ReplaceWithMaterialTypedId.DomainTypeName;
                        }
                    }
                }
            }

            // MaterialScrap
            foreach (var materialScrap in recipe.MaterialScrapValues.ToList())
            {
                // Scrap entries of a replaced source are repointed to the target only for
                // TakeOverAmount; every other action removes them.
                var materialRow = sharedStateCompositionRowsByMaterialTypedId.GetValueOrDefault(materialScrap.MaterialTypedId);
                if (materialRow?.MaterialType != null)
                {
                    if (_sharedState.ActionName == BestmixBatchProcessingReplaceMaterialsActions.TakeOverAmount.Name)
                    {
                        // The repointed entry is reassigned at its own position in the list.
                        var materialIndex = recipe.MaterialScrapValues.IndexOf(materialScrap);
                        materialScrap.Id = materialRow.ReplaceWithMaterialTypedId.Id;
                        materialScrap.MaterialTypeName = materialRow.ReplaceWithMaterialTypedId.DomainTypeName;
                        recipe.MaterialScrapValues[materialIndex] = materialScrap;
                    }
                    else
                    {
                        recipe.MaterialScrapValues.Remove(materialScrap);
                    }
                }
            }
            // Remarks that belong to a replaced source material are removed, since that material
            // leaves the composition.
            ClearCompositionRemarks(recipe, materialsTypedIdsPossibleToReplace);
            // Sensitivity data is cleared because the composition it was computed for has changed.
            recipe.SensitivityData.Clear();
            _formulaHelper.SetMaterialConstraintsSequence(recipe);
            // The constraint sequence and sub recipe update run after all repointing, then unused
            // materials are cleaned up and null absolute amounts are filled before the amounts are
            // recalculated.
            await _updateIncludedSubRecipesHelper.UpdateIncludedSubRecipes(recipe);
            SharedFormulaHelper.CleanupUnusedMaterials(recipe);
            ReplaceCompositionNullValuesFromInsertedRecipes(recipe);
            await _calculateCompositionAmountsHelper.CalculateAmounts(recipe);

            // After recalculation each pair's composition entries are reconciled, using
            // TargetExists as set by ReplaceMaterialConstraints.
            foreach (var materialToReplace in materialsTypedIdsPossibleToReplace)
            {
                #region 

                // With TakeOverAmount and a target already in the recipe, the source's visual
                // amounts are added to the target; a missing value counts as 0 but both missing
                // stays null, so target 10 plus source null gives 10.
                if (materialToReplace.TargetExists &&
                    _sharedState.ActionName == BestmixBatchProcessingReplaceMaterialsActions.TakeOverAmount.Name)
                {
                    var targetMaterial = recipe.Composition.Find(materialToReplace.TargetMaterialTypedId);
                    var sourceMaterial = recipe.Composition.Find(materialToReplace.SourceMaterialTypedId);
                    if (targetMaterial != sourceMaterial) //should never happen only if user wants to takeover the same material, the material is where it should be so no need to add it..
                    {
                        if (sourceMaterial.VisualAmountAbsolute != null ||
                            targetMaterial.VisualAmountAbsolute != null)
                            targetMaterial.VisualAmountAbsolute = targetMaterial.VisualAmountAbsolute.GetValueOrDefault() +
                                                                  sourceMaterial.VisualAmountAbsolute.GetValueOrDefault();
                        if (sourceMaterial.VisualAmountPercentage != null ||
                            targetMaterial.VisualAmountPercentage != null)
                            targetMaterial.VisualAmountPercentage =
                                targetMaterial.VisualAmountPercentage.GetValueOrDefault() +
                                sourceMaterial.VisualAmountPercentage.GetValueOrDefault();
                    }
                }
                // A composition entry for a target that was not in the recipe before is removed
                // here; SaveChanges later rewrites or clones the source entry into the target.
                if (!materialToReplace.TargetExists)
                {
                    var materialTarget = recipe.Composition.Find(materialToReplace.TargetMaterialTypedId);
                    if (materialTarget != null)
                    {
                        recipe.Composition.Remove(materialTarget);
                    }
                }
                #endregion
            }
        }
    }
    /// <summary>
    /// Removes the composition remarks of every source material in the given pairs, iterating a
    /// copy of the list so entries can be removed.
    /// </summary>
    private static void ClearCompositionRemarks(Recipe recipe, List<ReplaceMaterialChanges> materialsTypedIdsPossibleToReplace)
    {
        var materialsFromWhichRemarksAreToBeRemoved = materialsTypedIdsPossibleToReplace.Select(x => x.SourceMaterialTypedId).ToHashSet();
        foreach (var compositionRemarkValue in recipe.CompositionRemark.ToList())
        {
            if (materialsFromWhichRemarksAreToBeRemoved.Contains(compositionRemarkValue.MaterialTypedId))
            {
                recipe.CompositionRemark.Remove(compositionRemarkValue);
            }
        }
    }
    /// <summary>
    /// Starts the recursion with the formula as its own main formula.
    /// </summary>
    private static void ReplaceCompositionNullValuesFromInsertedRecipes(Formula formula)
    {
        ReplaceCompositionNullValuesFromInsertedRecipes(formula,formula);
    }
    /// <summary>
    /// Walks the composition depth first, resolving each recipe-based entry's sub formula from the
    /// main formula, and fills a null AmountAbsolute from AmountOnBase; entries with a value are
    /// kept.
    /// </summary>
    private static void ReplaceCompositionNullValuesFromInsertedRecipes(Formula mainFormula, Formula formula)
    {
        foreach (var composition in formula.Composition)
        {
            if (composition.IsRecipeBase)
            {
                var subFormula = mainFormula.GetSubFormula(composition.MaterialTypedId)!;
                ReplaceCompositionNullValuesFromInsertedRecipes(mainFormula, subFormula);
            }

            composition.AmountAbsolute ??= composition.AmountOnBase;
        }
    }
    /// <summary>
    /// For each pair: a missing source constraint drops the pair; an existing target constraint is
    /// reused and the source removed; otherwise the source constraint is repointed when the target
    /// is valid, or a repointed clone is made when not. Then visual values and push-pull commands
    /// are applied.
    /// </summary>
    private async Task ReplaceMaterialConstraints(Recipe recipe, List<ReplaceMaterialChanges> materialsToChangeInComposition, ConsolidatedCompositionCache consolidatedCompositionCache)
    {
        var materialConstraintsToVisualize = new List<MaterialConstraint>();
        var missingSourceMaterials = new HashSet<ReplaceMaterialChanges>();
        // Created on the first pair of a recipe and kept across calls until
        // GetRecipeCompositionRows clears the dictionary.
        var materialConstraints = MaterialConstraintsByRecipeId.GetOrAddValueForKey(recipe.Id, () => new MaterialConstraintCollection());
        // Taken once before any change; OrderByDescending puts null amounts last, and an empty
        // composition gives null.
        var highestAmountMaterial = recipe.Composition.OrderByDescending(x => x.AmountAbsolute).FirstOrDefault();
        foreach (var materialToChangeInComposition in materialsToChangeInComposition)
        {
            var targetMaterialConstraint = recipe.MaterialConstraints.Find(materialToChangeInComposition.TargetMaterialTypedId);
            var sourceMaterialConstraint = recipe.MaterialConstraints.Find(materialToChangeInComposition.SourceMaterialTypedId);

            // Because && binds tighter than ||, a non-ingredient target is always valid; an
            // ingredient target is invalid when the highest-amount action touches the highest
            // material, or when the floater action finds a floater constraint on source or target.
            var isTargetValid = !materialToChangeInComposition.TargetMaterialTypedId.IsIngredient() ||
                                (_sharedState.ActionName != BestmixBatchProcessingReplaceMaterialsActions.ReplaceAsPartHighestAmountMaterialIsAdjusted.Name ||
                                 (highestAmountMaterial == null || (highestAmountMaterial.MaterialTypedId != materialToChangeInComposition.TargetMaterialTypedId && highestAmountMaterial.MaterialTypedId != materialToChangeInComposition.SourceMaterialTypedId)))
                            &&  (_sharedState.ActionName != BestmixBatchProcessingReplaceMaterialsActions.ReplaceAsPartFloaterMaterialIsAdjusted.Name || (sourceMaterialConstraint?.IsFloater != true && targetMaterialConstraint?.IsFloater != true));

            if (sourceMaterialConstraint != null)
            {
                // The target already has a constraint: it is switched on and kept, and the source
                // constraint is removed unless source and target are the same material.
                if (targetMaterialConstraint != null)
                {
                    targetMaterialConstraint.Use = true;
                    targetMaterialConstraint.IsActiveProduct = materialToChangeInComposition.TargetIsActiveProduct;
                    materialConstraintsToVisualize.Add(targetMaterialConstraint);
                    if (sourceMaterialConstraint != targetMaterialConstraint)
                    {
                        var sourceMaterialIndex = recipe.MaterialConstraints.IndexOf(sourceMaterialConstraint);
                        recipe.MaterialConstraints.RemoveAt(sourceMaterialIndex);
                    }
                    // Marks the pair as having a target already present, which
                    // ReplaceMaterialsFromRecipes uses for TakeOverAmount and to keep the entry in
                    // the composition.
                    materialToChangeInComposition.TargetExists = true;
                    materialToChangeInComposition.IsTargetValid = isTargetValid;
                    materialConstraints.Add(targetMaterialConstraint);
                    continue;
                }

                // A target that is this recipe, or a version of it with the same formula master
                // guid, is invalid so a recipe never contains itself.
                var castToRecipe = materialToChangeInComposition.TargetMaterialTypedId.IsRecipe();
                var isThisRecipe = castToRecipe &&
                                   materialToChangeInComposition.TargetMaterialTypedId.Id == recipe.Id;
                var isVersionOfThisRecipe = castToRecipe && 
                                            ReplacementRecipeTypedIdsWithFormulaMasterGuid.TryGetValue(materialToChangeInComposition.TargetMaterialTypedId , out var targetFormulaMasterGuid) && 
                                            targetFormulaMasterGuid == recipe.FormulaMasterGuid;
                // Only product targets are checked against the linked product masters; each such
                // check makes two or three API calls.
                var isLinkedProductValid = !materialToChangeInComposition.TargetMaterialTypedId.IsProduct() ||
                                           await ValidateLinkedProducts(recipe, materialToChangeInComposition, materialToChangeInComposition.TargetIsActiveProduct);
                isTargetValid = isTargetValid && 
                                isLinkedProductValid &&
                                !(isThisRecipe || isVersionOfThisRecipe);

                // A valid target takes over the source constraint in place; enzyme type,
                // availability, framework command ids and overwrite flags are reset so the
                // push-pull commands applied at the end start from a clean state.
                if (isTargetValid)
                {
                    sourceMaterialConstraint.MaterialTypeName =
                        materialToChangeInComposition.TargetMaterialTypedId.DomainTypeName;
                    sourceMaterialConstraint.Id = materialToChangeInComposition.TargetMaterialTypedId.Id;
                    // The collection's domain key map is cleared right after the Id change, before
                    // further Find calls on it.
                    recipe.MaterialConstraints.ClearDomainKeyMap();
                    sourceMaterialConstraint.EnzymeTypeName = EnzymeType.Unknown.Name;
                    sourceMaterialConstraint.UserAvailable = null;
                    sourceMaterialConstraint.IsActiveProduct = materialToChangeInComposition.TargetIsActiveProduct;
                    sourceMaterialConstraint.LimitsCommandId = null;
                    sourceMaterialConstraint.IsLimitsFrameworkValueOverwritten = false;
                    sourceMaterialConstraint.MinMaxCommandId = null;
                    sourceMaterialConstraint.IsMinMaxFrameworkValueOverwritten = false;
                    materialConstraints.Add(sourceMaterialConstraint);
                    materialConstraintsToVisualize.Add(sourceMaterialConstraint);
                }
                else
                {
                    // An invalid target gets a repointed clone that is not added to the recipe;
                    // the source constraint stays, so the invalid replacement is shown but not
                    // applied to the recipe.
                    var materialConstraintClone = sourceMaterialConstraint.Clone();
                    materialConstraintClone.MaterialTypeName = materialToChangeInComposition.TargetMaterialTypedId.DomainTypeName;
                    materialConstraintClone.Id = materialToChangeInComposition.TargetMaterialTypedId.Id;
                    materialConstraintClone.EnzymeTypeName = EnzymeType.Unknown.Name;
                    materialConstraintClone.UserAvailable = null;
                    materialConstraintClone.IsActiveProduct = materialToChangeInComposition.TargetIsActiveProduct;
                    materialConstraintClone.LimitsCommandId = null;
                    materialConstraintClone.IsLimitsFrameworkValueOverwritten = false;
                    materialConstraintClone.MinMaxCommandId = null;
                    materialConstraintClone.IsMinMaxFrameworkValueOverwritten = false;
                    materialConstraints.Add(materialConstraintClone);
                    materialConstraintsToVisualize.Add(materialConstraintClone);
                }
                materialToChangeInComposition.IsTargetValid = isTargetValid;
            }
            else
            {
                // Pairs whose source has no constraint are collected and removed from the stored
                // list after the loop.
                missingSourceMaterials.Add(materialToChangeInComposition);
            }
        }
        // Removes the same pair objects from the stored per-recipe list, so the row builder and
        // SaveChanges no longer see them.
        MaterialsTypedIdsByRecipeId[recipe.Id].RemoveAll(missingSourceMaterials.Contains);
        // Visual values of the reused, repointed and cloned constraints are derived from their
        // base values before push-pull commands are applied to them.
        UpdateVisualValuesOfComposition(recipe, materialConstraintsToVisualize);
        // Includes the targets of every pair passed in, including those just dropped for a missing
        // source.
        var userSelectedMaterialIds = materialsToChangeInComposition.Select(x => x.TargetMaterialTypedId).ToList();
        var replaceCompositionMetadata =
            consolidatedCompositionCache.GetOrAdd(userSelectedMaterialIds.ToHashSet(), recipe);
        await _formulaPushPullFrameworkCacheHelper.ApplyLatestPushPullCommandsToNewMaterials(recipe, materialConstraintsToVisualize, recipe.ConsolidatedMaterialConstraints, userSelectedMaterialIds, replaceCompositionMetadata);
    }

    
    /// <summary>
    /// Returns false when the target's product master is already used by the recipe, ignoring the
    /// source's own master, or, for an active product, when the recipe is already linked to that
    /// master; with masters {5, 8}, source master 5 and target master 8 the result is false, with
    /// target master 5 it is true.
    /// </summary>
    private async Task<bool> ValidateLinkedProducts(Recipe recipe, ReplaceMaterialChanges productTypedId, bool activeProduct)
    {
        var dataSet =new  WorkingDataSet(_bestmixSharedBusinessServices.Context);
        // The dimension id comes from a new working data set built on the shared context.
        var existingProductMasterIdsForRecipeIds = await GetExistingProductMasterIdsForRecipeIds(recipe.Id, dataSet.DimensionId);
        if (productTypedId.SourceMaterialTypedId.IsProduct())
        {
            var sourceListProduct = _bestmixSharedBusinessServices.ListObjectCache.Get<ListProduct>(productTypedId.SourceMaterialTypedId.Id);
            // The source's own master is removed first, so replacing a product by another product
            // of the same master stays valid.
            existingProductMasterIdsForRecipeIds.Remove(sourceListProduct.ProductMasterId);
        }
        var targetListProduct = _bestmixSharedBusinessServices.ListObjectCache.Get<ListProduct>(productTypedId.TargetMaterialTypedId.Id);
        var targetListProductMaster = _bestmixSharedBusinessServices.ListObjectCache.Get<ListProduct>(targetListProduct.ProductMasterId);
        if (existingProductMasterIdsForRecipeIds.Any(x => x == targetListProductMaster.Id))
        {
            return false;
        }

        if (activeProduct)
        {
            var linkedRecipeProductMasters = await GetRecipeLinkedProductMasters(recipe.Id);
            if (linkedRecipeProductMasters.Any(x => x.ProductMasterId == targetListProductMaster.Id))
            {
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// Asks the API for the product master ids of the single recipe in the given dimension and
    /// deserializes the JSON list.
    /// </summary>
    private async Task<List<int>> GetExistingProductMasterIdsForRecipeIds(int recipeId, int? dimensionId)
    {
        var arg = new GetProductMasterIdsForRecipeIdsArg(dimensionId, new HashSet<int>() { recipeId });
        var response = (await _bestmixSharedBusinessServices.ExecuteFunction(
            ApiFunction.GetProductMasterIdsForRecipeIds, new Recipe(), arg)).Result.Json!;
        return response.FromJson<List<int>>()!;
    }
    /// <summary>
    /// Asks the API for the recipe-to-product-master links of the single recipe and deserializes
    /// them.
    /// </summary>
    private async Task<List<RecipeProductMaster>> GetRecipeLinkedProductMasters(int recipeId)
    {
        var arg = new FunctionArgument().WithIntList(new List<int> { recipeId });
        var response = (await _bestmixSharedBusinessServices.ExecuteFunction(ApiFunction.GetRecipeProductMasterLinks,
            new ProductMaster(), arg)).Result.Json!;
        return response.FromJson<List<RecipeProductMaster>>()!;
    }


    /// <summary>
    /// Changes a constraint's type and recomputes every base value from the unchanged visual values
    /// with the new type's multiplier; a VisualMinimum of 5 with multiplier 100 gives a Minimum of
    /// 0.05.
    /// </summary>
    public void SetMaterialConstraintType(int recipeId, NorrorelTypedId materialTypedId, string constraintTypeName)
    {
        var recipe = RecipesLocalCache.GetValueForKey(recipeId);
        var materialConstraint = recipe.MaterialConstraints.Find(materialTypedId);
        materialConstraint.ConstraintTypeName = constraintTypeName;
        var visualMultiplier = MaterialConstraintFactorApplied100(recipe, materialConstraint.ConstraintType);
        materialConstraint.Minimum = materialConstraint.VisualMinimum / visualMultiplier;
        materialConstraint.Maximum = materialConstraint.VisualMaximum / visualMultiplier;
        materialConstraint.LowerLimit = materialConstraint.VisualLowerLimit / visualMultiplier;
        materialConstraint.UpperLimit = materialConstraint.VisualUpperLimit / visualMultiplier;
        materialConstraint.RootMinimum = materialConstraint.VisualRootMinimum / visualMultiplier;
        materialConstraint.RootMaximum = materialConstraint.VisualRootMaximum / visualMultiplier;
    }
    /// <summary>
    /// Writes an edited amount field to each edited row and copies the amount fields to the rows
    /// with the same DomainKey in the per-material, per-recipe-and-material and per-recipe lists;
    /// the second tuple element has no name, so it is read as Item2.
    /// </summary>
    public Task SetFormulaCompositionValue(string fieldName, List<RowCellValue> listRowCellArg, (List<BatchProcessingRecipeChangeCompositionPerMaterialRow> perMaterialRows, List<BatchProcessingRecipeChangeCompositionPerRecipeAndMaterialRow>, List<BatchProcessingRecipeChangeCompositionPerRecipeRow> perRecipeRows) rowsByType)
    {
        // Each ToDictionary throws if a list holds two rows with the same DomainKey.
        var perMaterialRowsByMaterialTypedIdFormulaId = rowsByType.perMaterialRows.ToDictionary(r => r.DomainKey);
        var perRecipeAndMaterialRowsByMaterialTypedIdFormulaId = rowsByType.Item2.ToDictionary(r => r.DomainKey);
        var perRecipeRowsByMaterialTypedIdFormulaId = rowsByType.Item3.ToDictionary(r=>r.DomainKey);
        // Copies the four amount fields, skipping the row that was itself edited.
        void SyncProperties(IRecipeChangeCompositionRow changedRow, IRecipeChangeCompositionRow rowToUpdate)
        {
            if (changedRow != rowToUpdate)
            {
                rowToUpdate.VisualAmountAbsolute = changedRow.VisualAmountAbsolute;
                rowToUpdate.VisualAmountPercentage = changedRow.VisualAmountPercentage;
                rowToUpdate.VisualQuantity = changedRow.VisualQuantity;
                rowToUpdate.QuantityUnitId = changedRow.QuantityUnitId;
            }
        }
        foreach (var rowCellValue in listRowCellArg)
        {
            if (rowCellValue.CurrentRow is IRecipeChangeCompositionRow changedRow)
            {
                // Setting one amount input clears the competing ones, so only one of absolute,
                // percentage or quantity defines the amount; quantity and its unit clear only the
                // absolute and percentage values and keep each other.
                switch (fieldName)
                {
                    case nameof(IRecipeChangeCompositionRow.VisualAmountAbsolute):
                            changedRow.VisualAmountAbsolute = (double?)rowCellValue.CellValue;
                            changedRow.VisualAmountPercentage = null;
                            changedRow.VisualQuantity = null;
                            changedRow.QuantityUnitId = null;
                        break;
                    case nameof(IRecipeChangeCompositionRow.VisualAmountPercentage):
                        changedRow.VisualAmountPercentage = (double?)rowCellValue.CellValue;
                        changedRow.VisualAmountAbsolute = null;
                        changedRow.VisualQuantity = null;
                        changedRow.QuantityUnitId = null;
                        break;
                    case nameof(IRecipeChangeCompositionRow.VisualQuantity):
                        changedRow.VisualQuantity = (double?)rowCellValue.CellValue;
                        changedRow.VisualAmountAbsolute = null;
                        changedRow.VisualAmountPercentage = null;
                        break;
                    case nameof(IRecipeChangeCompositionRow.QuantityUnitId):
                        // The cell holds a ListUnit; any other or null value leaves QuantityUnitId
                        // null.
                        changedRow.QuantityUnitId = (rowCellValue.CellValue as ListUnit)?.Id;
                        changedRow.VisualAmountAbsolute = null;
                        changedRow.VisualAmountPercentage = null;
                        break;
                }
                // The same DomainKey is looked up in all three lists, and each found row receives
                // the edited values.
                var perMaterialRow = perMaterialRowsByMaterialTypedIdFormulaId.GetValueForKey(changedRow.DomainKey);
                var perRecipeAndMaterialRow = perRecipeAndMaterialRowsByMaterialTypedIdFormulaId.GetValueForKey(changedRow.DomainKey);
                var perRecipeRow = perRecipeRowsByMaterialTypedIdFormulaId.GetValueForKey(changedRow.DomainKey);
                SyncProperties(changedRow, perMaterialRow);
                SyncProperties(changedRow, perRecipeAndMaterialRow);
                SyncProperties(changedRow, perRecipeRow);
            }
        }
        // All work is synchronous, so a completed task is returned.
        return Task.CompletedTask;
    }
    /// <summary>
    /// Applies an edited constraint cell to the cached recipe's constraint, taking values from the
    /// push-pull framework when it supplies any, and returns the changed constraints keyed by
    /// recipe DomainKey and material; Add throws if one call edits the same recipe and material
    /// twice.
    /// </summary>
    public async Task<Dictionary<(string recipeDomainKey, NorrorelTypedId materialTypedId), MaterialConstraint>> SetMaterialConstraintValue(string fieldName, FormulaPushPullRestoreMode pushPullRestoreMode, List<RowCellValue> listRowCellArg)
    {
        var changedConstraintsById = new Dictionary<(string recipeDomainKey, NorrorelTypedId materialTypedId), MaterialConstraint>();

        foreach (var rowCellValue in listRowCellArg)
        {
            // A row of none of the three row types leaves recipe id 0 and a null material id.
            var recipeId = 0;
            NorrorelTypedId? materialTypedId = null;
            if (rowCellValue.CurrentRow is BatchProcessingRecipeChangeCompositionPerRecipeAndMaterialRow perRecipeAndMaterialRow)
            {
                recipeId = perRecipeAndMaterialRow.FormulaId;
                materialTypedId = perRecipeAndMaterialRow.MaterialTypedId;
            }
            else if (rowCellValue.CurrentRow is BatchProcessingRecipeChangeCompositionPerMaterialRow perMaterialRow)
            {
                recipeId = perMaterialRow.FormulaId;
                materialTypedId = perMaterialRow.MaterialTypedId;
            }
            else if (rowCellValue.CurrentRow is BatchProcessingRecipeChangeCompositionPerRecipeRow perRecipeRow)
            {
                recipeId = perRecipeRow.FormulaId;
                materialTypedId = perRecipeRow.MaterialTypedId;
            }

            var recipe = RecipesLocalCache.GetValueForKey(recipeId);
            var materialConstraint = recipe.MaterialConstraints.Find(materialTypedId!);
            // Decides whether the framework values apply for this constraint and restore mode; the
            // helper then returns the framework constraints, or null, and whether the framework
            // value counts as overwritten.
            var isPushPullFrameworkOverrideApplicable =
                FormulaPushPullFrameworkViewModelHelper.IsPushPullFrameworkOverrideApplicable(materialConstraint, true, pushPullRestoreMode);
            var (pushPullConstraintsForLimits, isPushPullFrameworkValueOverwritten) =
                await FormulaPushPullFrameworkViewModelHelper.GetFrameworkConstraintDataForComposition(recipe,
                    materialConstraint, _formulaPushPullFrameworkCacheHelper, isPushPullFrameworkOverrideApplicable,
                    rowCellValue.CellValue, pushPullRestoreMode);
            var visualMultiplier = MaterialConstraintFactorApplied100(recipe, materialConstraint.ConstraintType);
            // Framework values are base values: MinMax restores minimum and maximum, Limits
            // restores the lower and upper limit, each converted to visual values with the
            // multiplier.
            if (pushPullConstraintsForLimits != null)
            {
                if (pushPullRestoreMode == FormulaPushPullRestoreMode.MinMax)
                {
                    SetConstraintValue(materialConstraint, "VisualMinimum", pushPullConstraintsForLimits.Minimum,
                        visualMultiplier);
                    SetConstraintValue(materialConstraint, "VisualMaximum", pushPullConstraintsForLimits.Maximum,
                        visualMultiplier);
                }
                else if (pushPullRestoreMode == FormulaPushPullRestoreMode.Limits)
                {
                    SetConstraintValue(materialConstraint, "VisualLowerLimit",
                        pushPullConstraintsForLimits.LowerLimit,
                        visualMultiplier);
                    SetConstraintValue(materialConstraint, "VisualUpperLimit",
                        pushPullConstraintsForLimits.UpperLimit,
                        visualMultiplier);
                }
            }
            else
            {
                // Without framework values the cell value is written directly: Use as a bool, and
                // every other field as a visual value whose base value is divided by the
                // multiplier.
                if (fieldName == nameof(MaterialConstraint.Use))
                {
                    materialConstraint.Use = (bool)rowCellValue.CellValue!;
                }
                else
                {
                    SetConstraintValue(materialConstraint, fieldName, (double?)rowCellValue.CellValue,
                        visualMultiplier, true);
                }
            }

            // The overwritten flag is stored per restore mode; None leaves both flags unchanged
            // and any other mode throws.
            switch (pushPullRestoreMode)
            {
                case FormulaPushPullRestoreMode.Limits:
                    materialConstraint.IsLimitsFrameworkValueOverwritten = isPushPullFrameworkValueOverwritten;
                    break;
                case FormulaPushPullRestoreMode.MinMax:
                    materialConstraint.IsMinMaxFrameworkValueOverwritten = isPushPullFrameworkValueOverwritten;
                    break;
                case FormulaPushPullRestoreMode.None:
                    break;
                default:
                    throw new ArgumentOutOfRangeException("This FormulaPushPullRestoreMode is not supported is this context");
            }

            changedConstraintsById.Add((recipe.DomainKey, materialTypedId!), materialConstraint);
            materialTypedId = null;
        }

        return changedConstraintsById;
    }
    /// <summary>
    /// Recomputes the visual values from the base values, the inverse of the division used in the
    /// edit methods; a Minimum of 0.05 with multiplier 100 becomes a VisualMinimum of 5.
    /// </summary>
    private void UpdateVisualValuesOfComposition(Recipe recipe, IEnumerable<MaterialConstraint> materialsToReplaceToComposition)
    {
        foreach (var materialConstraint in materialsToReplaceToComposition)
        {
            var visualMultiplier = MaterialConstraintFactorApplied100(recipe, materialConstraint.ConstraintType);
            materialConstraint.VisualMinimum = materialConstraint.Minimum * visualMultiplier;
            materialConstraint.VisualMaximum = materialConstraint.Maximum * visualMultiplier;
            materialConstraint.VisualLowerLimit = materialConstraint.LowerLimit * visualMultiplier;
            materialConstraint.VisualUpperLimit = materialConstraint.UpperLimit * visualMultiplier;
            materialConstraint.VisualRootMinimum = materialConstraint.RootMinimum * visualMultiplier;
            materialConstraint.VisualRootMaximum = materialConstraint.RootMaximum * visualMultiplier;
        }
    }
    /// <summary>
    /// Multiplier between base and visual constraint values: the constraint type's factor, times
    /// 100 only when the recipe applies factor 100 and the type is an absolute or dry matter
    /// constraint; a factor of 1 gives 100 or 1.
    /// </summary>
    private double MaterialConstraintFactorApplied100(Recipe recipe, BestmixFormulaMaterialConstraintType constraintType)
    {
        var constraintTypeFactor = MaterialConstraintFactor(recipe, constraintType);
        // The result is not null here because a non-null double is passed in as the amount.
        return ApplyFactor100(recipe.ApplyFactor100ToComposition, constraintTypeFactor, constraintType.IsAbsOrDmConstraint())!.Value;
    }
    /// <summary>
    /// Multiplies by 100 only when apply is true, the amount is not null and the flag is set;
    /// otherwise the amount is returned unchanged.
    /// </summary>
    private static double? ApplyFactor100(bool applyFactor100ToComposition, double? visualAmount, bool apply = true)
    {
        if (apply && visualAmount != null && applyFactor100ToComposition)
        {
            visualAmount *= 100;
        }
        return visualAmount;
    }
    /// <summary>
    /// Delegates to the display helper, supplying callbacks for reference value conversion from
    /// base, the recipe's percentual flag and its composition display factor, plus the composition
    /// converter.
    /// </summary>
    private double MaterialConstraintFactor(Recipe recipe, BestmixFormulaMaterialConstraintType bestmixFormulaMaterialConstraintType)
    {
        return FormulaCompositionDisplayHelper.MaterialConstraintFactor(
            bestmixFormulaMaterialConstraintType,
            value => FormulaCompositionDisplayHelper.ConvertReferenceValueFromBase(recipe, _unitConverterNutrient,
                value),
            () => recipe.IsPercentual,
            () => FormulaCompositionDisplayHelper.ApplyCompositionDisplayFactor(recipe, recipe),
            _unitConverterComposition!);
    }

    




    /// <summary>
    /// Saves every recipe with at least one row whose result is not NoAction, rewriting its
    /// composition per action first; returns true at once when none qualifies, and otherwise true
    /// only if every chunk's save succeeded.
    /// </summary>
    public async Task<bool> SaveChanges(string reasonForChange, List<BatchProcessingRecipeChangeCompositionPerRecipeRow> viewPerRecipeRows)
    {
        // Groups the built rows by recipe and keeps a recipe when any of its rows carries a result
        // other than NoAction; the recipes come from RecipesLocalCache, so all grid edits are
        // included.
        var recipesToSave = BatchProcessingRecipeChangeCompositionRows.ValuesByRecipesRows
            .GroupBy(x => x.FormulaId).ToDictionary(x => x.Key, x => x.ToList()).Where(x =>
                x.Value.Any(a => a.ChangeCompositionResultName != BestmixChangeCompositionResult.NoAction.Name))
            .Select(x => RecipesLocalCache[x.Key]).ToList();
        if (!recipesToSave.Any())
            return true;
        // Recipes are sent at most 100 per API call.
        var recipeChunks = recipesToSave.ChunkList(100);
        // Keyed by target material and recipe id; ToDictionary throws if the view holds two rows
        // for the same pair.
        var perRecipeRowsByMaterialTypedIdFormulaId = viewPerRecipeRows.ToDictionary(x =>
            new ValueTuple<NorrorelTypedId, int>(x.MaterialTypedId, x.FormulaId));
        var responses = new List<FunctionResponse>();
        foreach (var chunk in recipeChunks)
        {
            // Built from all recipes, not only the chunk, so every chunk sends the same distinct
            // list of source and target pairs.
            var replaceMaterialInfoList = MaterialsTypedIdsByRecipeId.SelectMany(x => x.Value)
                .Select(x => (x.SourceMaterialTypedId, x.TargetMaterialTypedId)).Distinct().ToList();
            foreach (var recipe in chunk)
            {
                // The formula cache is dropped before the composition is rewritten.
                recipe.FormulaRelatedData.FormulaCache = null;
                var replaceMaterialChanges = MaterialsTypedIdsByRecipeId[recipe.Id];
                // The floating material is the entry with the highest absolute amount, and the
                // floater is the composition entry of the first constraint marked IsFloater; both
                // and the totals are taken before any change.
                var floatingMaterial = recipe.Composition.OrderByDescending(x => x.AmountAbsolute)
                    .FirstOrDefault();
                var floatingConstraint = recipe.MaterialConstraints.FirstOrDefault(x => x.IsFloater);
                var floatingInComposition =
                    floatingConstraint != null ? recipe.Composition.GetByDomainKey(floatingConstraint.DomainKey) : null;
                var totalSum = recipe.Composition.Sum(x => x.AmountAbsolute ?? 0);
                var totalSumVisual = recipe.Composition.Sum(x => x.VisualAmountAbsolute ?? 0);
                // Actions other than replace-on-top and replace-as-part rename the source entry to
                // the target in place; an existing separate target entry is merged into it and
                // removed.
                if (!BestmixBatchProcessingReplaceMaterialsActions.IsReplaceOnTopOrReplaceAsPart(_sharedState
                        .ActionName))
                {
                    replaceMaterialChanges.ForEach(x =>
                    {
                        var sourceComposition = recipe.Composition.Find(x.SourceMaterialTypedId);
                        if (sourceComposition != null)
                        {
                            var targetComposition = recipe.Composition.Find(x.TargetMaterialTypedId);
                            var targetMaterialConstraint = recipe.MaterialConstraints.Find(x.TargetMaterialTypedId);
                            // The source entry is renamed to the target, takes the target
                            // constraint's active product flag and loses its Not100Percent flag;
                            // reference values are cleared when either side is an ingredient.
                            sourceComposition.MaterialTypeName = x.TargetMaterialTypedId.DomainTypeName;
                            sourceComposition.Id = x.TargetMaterialTypedId.Id;
                            if (targetMaterialConstraint != null)
                            {
                                sourceComposition.IsActiveProduct = targetMaterialConstraint.IsActiveProduct;
                            }

                            sourceComposition.Not100Percent = false;
                            if (x.SourceMaterialTypedId.IsIngredient() || x.TargetMaterialTypedId.IsIngredient())
                            {
                                sourceComposition.ClearReferenceValues();
                            }
                            var takeOverAmount = _sharedState.ActionName == BestmixBatchProcessingReplaceMaterialsActions.TakeOverAmount.Name;
                            if (targetComposition != null && sourceComposition != targetComposition)
                            {
                                // With TakeOverAmount, source 30 and target 20 give 50; with any
                                // other of these actions the entry takes the target's 20, and a
                                // null target amount leaves the source amount as it was.
                                if (targetComposition.AmountAbsolute != null)
                                {
                                    sourceComposition.AmountAbsolute = takeOverAmount
                                        ? sourceComposition.AmountAbsolute.GetValueOrDefault() + targetComposition.AmountAbsolute
                                        : targetComposition.AmountAbsolute;
                                }
                                recipe.Composition.Remove(targetComposition);
                            }
                            else
                            {
                                // Without a separate target entry, actions other than
                                // TakeOverAmount set the amount to 0, while TakeOverAmount keeps
                                // the source amount.
                                if (!takeOverAmount)
                                {
                                    sourceComposition.AmountAbsolute = 0;
                                }
                            }
                        }

                    });
                }
                else
                {
                    // Replace-on-top and replace-as-part: allowed targets for the recipe's
                    // customer, excluding this recipe and versions of it, decide which sources get
                    // a new entry.
                    var materialTypedIdsPossibleToReplace = _selectedMaterialsByCustomerLookup[-1].ToList();
                    if (recipe.CustomerId != -1)
                    {
                        materialTypedIdsPossibleToReplace =
                            materialTypedIdsPossibleToReplace.Concat(_selectedMaterialsByCustomerLookup[recipe.CustomerId])
                                .ToList();
                    }

                    var newMaterialsTypedIdsPossibleToReplace = materialTypedIdsPossibleToReplace.Where(x =>
                    {
                        var isRecipe = x.DomainTypeName == BestmixDomainType.Recipe.Name;
                        var recipeIdIsThisNewRecipe = isRecipe && x.Id == recipe.Id;
                        var isVersionOfThisRecipe = isRecipe &&
                                                    ReplacementRecipeTypedIdsWithFormulaMasterGuid.TryGetValue(x,
                                                        out var targetFormulaMasterGuid) &&
                                                   targetFormulaMasterGuid == recipe.FormulaMasterGuid;
                        return !(recipeIdIsThisNewRecipe || isVersionOfThisRecipe);
                    }).ToList();
                    // Sources present in the composition whose target is allowed; only pairs with
                    // such a source are handed to the adjustment helper.
                    var materialTypedIdsPossibleToReplaceIds = replaceMaterialChanges.Where(x =>
                        recipe.Composition.Any(y => y.MaterialTypedId == x.SourceMaterialTypedId) &&
                        newMaterialsTypedIdsPossibleToReplace.Contains(x.TargetMaterialTypedId))
                        .Select(x => x.SourceMaterialTypedId).ToHashSet();
                    var helper = new BatchProcessingRecipeReplaceCompositionAdjustmentHelper(_bestmixSharedBusinessServices);
                    var replaceMaterialInfoListByMaterialTypedId = replaceMaterialInfoList
                        .Where(r => materialTypedIdsPossibleToReplaceIds.Contains(r.Item1)).ToList();
                    var newMaterialsComposition = new CompositionValueCollection();
                    foreach (var replaceMaterialInfo in replaceMaterialInfoListByMaterialTypedId)
                    {
                        var sourceTypedId = replaceMaterialInfo.Item1;
                        var targetTypedId = replaceMaterialInfo.Item2;
                        // The per-recipe row holds the amounts entered in the grid for this target
                        // and recipe; the indexer throws if the view has no such row.
                        var perRecipeRow = perRecipeRowsByMaterialTypedIdFormulaId[(targetTypedId, recipe.Id)];
                        var sourceCompositionValue = recipe.Composition.Find(sourceTypedId);
                        // A clone of the source entry becomes the new target entry, with the
                        // grid's amounts and an amount base chosen by whether the recipe has an
                        // absolute composition; the source entry itself stays.
                        var newCompositionValue = sourceCompositionValue?.Clone();
                        var targetComposition = recipe.Composition.Find(targetTypedId);
                        if(newCompositionValue!=null)
                        {
                            var materialConstraint = recipe.MaterialConstraints.Find(targetTypedId);
                            newCompositionValue.MaterialTypeName = targetTypedId.DomainTypeName;
                            newCompositionValue.Id = targetTypedId.Id;
                            if (materialConstraint!=null)
                            {
                                newCompositionValue.IsActiveProduct = materialConstraint.IsActiveProduct;
                            }          
                            newCompositionValue.Not100Percent = false;
                            if (sourceTypedId.IsIngredient() ||
                                targetTypedId.IsIngredient())
                            {
                                newCompositionValue.ClearReferenceValues();
                            }
                            newCompositionValue.VisualAmountAbsolute = perRecipeRow.VisualAmountAbsolute;
                            newCompositionValue.VisualAmountPercentage = perRecipeRow.VisualAmountPercentage;
                            newCompositionValue.VisualQuantity = perRecipeRow.VisualQuantity;
                            newCompositionValue.QuantityUnitId = perRecipeRow.QuantityUnitId;
                            newCompositionValue.AmountBaseName = recipe.HasAbsoluteComposition
                                ? BestmixAmountBase.Absolute.Name
                                : BestmixAmountBase.Percentage.Name;
                            newMaterialsComposition.Add(newCompositionValue);
                            // When the target already exists, its amounts are folded into the
                            // source, the highest-amount material or the floater, depending on the
                            // action, and the target entry is removed; the lifted nullable
                            // addition gives null when either side is null.
                            if (targetComposition != null)
                            {
                                if (_sharedState.ActionName ==
                                    BestmixBatchProcessingReplaceMaterialsActions.ReplaceOnTopBatchWeightIsAdjusted.Name)
                                {
                                    sourceCompositionValue!.VisualAmountAbsolute =
                                        sourceCompositionValue.VisualAmountAbsolute + targetComposition.VisualAmountAbsolute;
                                    sourceCompositionValue.VisualAmountPercentage =
                                        sourceCompositionValue.VisualAmountPercentage +
                                        targetComposition.VisualAmountPercentage;
                                    sourceCompositionValue.VisualQuantity =
                                        sourceCompositionValue.VisualQuantity + targetComposition.VisualQuantity;
                                    sourceCompositionValue.AmountAbsolute = sourceCompositionValue.AmountAbsolute +
                                                                            targetComposition.AmountAbsolute;
                                }

                                if (_sharedState.ActionName ==
                                    BestmixBatchProcessingReplaceMaterialsActions
                                        .ReplaceAsPartHighestAmountMaterialIsAdjusted.Name)
                                {
                                    if (floatingMaterial != null)
                                    {
                                        floatingMaterial.VisualAmountAbsolute = floatingMaterial.VisualAmountAbsolute
                                                                                +
                                                                                targetComposition
                                                                                    .VisualAmountAbsolute;
                                        floatingMaterial.VisualAmountPercentage =
                                            floatingMaterial.VisualAmountPercentage
                                            + targetComposition
                                                .VisualAmountPercentage;
                                        floatingMaterial.VisualQuantity = floatingMaterial.VisualQuantity
                                                                          + targetComposition
                                                                              .VisualQuantity;
                                        floatingMaterial.AmountAbsolute = floatingMaterial.AmountAbsolute
                                                                          + targetComposition
                                                                              .AmountAbsolute;
                                    }
                                }

                                if (_sharedState.ActionName ==
                                    BestmixBatchProcessingReplaceMaterialsActions
                                        .ReplaceAsPartFloaterMaterialIsAdjusted.Name)
                                {
                                    if (floatingInComposition != null)
                                    {
                                        floatingInComposition.VisualAmountAbsolute =
                                            floatingInComposition.VisualAmountAbsolute
                                            + targetComposition
                                                .VisualAmountAbsolute;
                                        floatingInComposition.VisualAmountPercentage =
                                            floatingInComposition.VisualAmountPercentage
                                            + targetComposition
                                                .VisualAmountPercentage;
                                        floatingInComposition.VisualQuantity =
                                            floatingInComposition.VisualQuantity
                                            + targetComposition
                                                .VisualQuantity;
                                        floatingInComposition.AmountAbsolute = floatingInComposition.AmountAbsolute
                                                                               + targetComposition
                                                                                   .AmountAbsolute;
                                    }
                                }

                                recipe.Composition.Remove(targetComposition);
                            }
                        }
                    }

                    // The helper gets the new entries, the pairs, the action, the default
                    // constraint type from user settings and the totals taken before the changes.
                    await helper.UpdateMaterialCompositionValue(recipe, newMaterialsComposition, replaceMaterialInfoListByMaterialTypedId,
                        BestmixBatchProcessingReplaceMaterialsActions.GetByName(_sharedState.ActionName),
                        BestmixFormulaMaterialConstraintType.GetDefaultConstraintTypeNameFromUserSettingsForFormula(recipe, _userSettingsService), totalSum, totalSumVisual);


                }
                // Amounts are recalculated for every recipe of the chunk, whichever branch ran.
                await _calculateCompositionAmountsHelper.CalculateAmounts(recipe);
            }

            // Limits the evaporation factors sent to the recipes of this chunk.
            var currentRecipeIds = new HashSet<int>(chunk.Select(r => r.Id));


            var arg = new BatchProcessingRecipeChangeCompositionSaveArg
            {
                ChangedRecipes = chunk,
                RecalculateAnalysis = true,
                ReasonForChange = reasonForChange,
                ReplaceCompositionActionName = _sharedState.ActionName,
                ReplaceDeclaration = _sharedState.ReplaceDeclaration,
                EvaporationFactorsByRecipe = EvaporationFactorsByRecipe
                    .Where(x => currentRecipeIds.Contains(x.Key)).ToDictionary(i=>i.Key,i=>i.Value),
                ReplaceMaterialInfoList = replaceMaterialInfoList,
                ReplaceToNewVersion = _sharedState.ReplaceToNewVersion
            };
            // Chunks are saved one after another, so chunks sent before a failing one are already
            // stored.
            var result = await _bestmixSharedBusinessServices.ExecuteFunction(ApiFunction.BatchProcessingRecipeChangeCompositionSave,new Recipe(),arg);
            responses.Add(result);
        }
       
        // Only the success flag of the combined response is returned to the caller.
        return (responses.All(r => r.Success) ? FunctionResponse.Ok() : FunctionResponse.Fail(string.Join(Environment.NewLine, responses.Where(r=>!r.Success).Select(r=>r.ReasonFailure)).AsToken(), NorrorelTranslateToken.MsgBox_SaveFailedTitle)).Success;

    }
    #endregion

    /// <summary>
    /// Sets one of the four visual fields together with its base field; with isVisual the value is
    /// visual and the base is value / factor, otherwise the value is a base and the visual is value
    /// * factor; with factor 100, visual 5 gives base 0.05, and null stays null.
    /// </summary>
    internal static void SetConstraintValue(MaterialConstraint materialConstraint, string fieldName, double? newValue, double factor, bool isVisual = false)
    {
        var visualValue = isVisual ? newValue : newValue * factor;
        var value = isVisual ? newValue / factor : newValue;
        switch (fieldName)
        {
            case "VisualMinimum":
                materialConstraint.VisualMinimum = visualValue;
                materialConstraint.Minimum = value;
                return;
            case "VisualMaximum":
                materialConstraint.VisualMaximum = visualValue;
                materialConstraint.Maximum = value;
                return;
            case "VisualLowerLimit":
                materialConstraint.VisualLowerLimit = visualValue;
                materialConstraint.LowerLimit = value;
                return;
            case "VisualUpperLimit":
                materialConstraint.VisualUpperLimit = visualValue;
                materialConstraint.UpperLimit = value;
                return;
            // Any other field name, including the root limits and Use, throws.
            default:
                throw new Exception("Unsupported fieldName");
        }
    }
}
