/*
 * Loads the selected rations from the server, swaps chosen source materials for target materials
 * in their constraints and related lists, builds the grid rows for three batch-processing views,
 * lets the grid edit constraint values, and saves the modified rations back.
 * GetRationCompositionRows must run first: it fills RationsLocalCache, MaterialsTypedIdsByRationId
 * and MaterialConstraintsByRationId, which SetMaterialConstraintType, SetFormulaMaterialValueTask
 * and SaveChanges then read and change. Within one load, InitializeRations normalises each ration
 * and computes its amounts. ReplaceMaterialsFromRations then applies the changes from the shared
 * composition rows, limited per ration by customer and by linked product masters. Visible and
 * stored constraint values are converted in both directions with the same factor from
 * MaterialConstraintFactorApplied100.
 */
using System.Collections.Concurrent;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.BatchProcessing.ChangeComposition.Ration;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.ChangeCompositionBatchProcessing;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.ChangeComposition;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Helpers.BatchProcessingPerf.ChangeComposition.RationComposition;

/// <summary>
/// Keeps state between a load and the later edits and save, so one instance must serve the whole
/// replace session for a given set of rations.
/// </summary>
public class BatchProcessingRationReplaceCompositionHelper
{
    private readonly BestmixSharedBusinessServices _bestmixSharedBusinessServices;
    private readonly FormulaDimensionHelper _formulaDimensionHelper;
    private readonly FormulaUpdateIncludedSubRecipesHelper _updateIncludedSubRecipesHelper;
    private readonly FormulaHelper _formulaHelper;
    private readonly FormulaCalculateCompositionAmountsHelper _calculateCompositionAmountsHelper;
    private readonly SharedBatchProcessingFormulaComposition _sharedState;
    /// <summary>
    /// Built on the first call to GetRationCompositionRows and reused by later calls on the same
    /// instance; MaterialConstraintFactor reads both converters, so they must exist before any
    /// visual value is converted.
    /// </summary>
    private UnitConverterComposition? _unitConverterComposition;
    private UnitConverterNutrient? _unitConverterNutrient;
    /// <summary>
    /// Selected material typed ids grouped by the CustomerId of the material, filled on each load
    /// and read per ration in ReplaceMaterialsFromRations.
    /// </summary>
    private ILookup<int, NorrorelTypedId> _selectedMaterialsByCustomerLookup;
    private List<ListRation> _selectedRations;
    /// <summary>
    /// Name of the requested target composition type, set on each load; it drives
    /// IsConcentrateForConcentrateRations.
    /// </summary>
    private string _targetCompositionTypeName;

    /// <summary>
    /// Every helper shares one BestmixSharedBusinessServices wrapper, and the shared state is cast
    /// to SharedBatchProcessingFormulaComposition, so any other implementation of the interface
    /// fails here with an InvalidCastException.
    /// </summary>
    public BatchProcessingRationReplaceCompositionHelper(ISharedBusinessServices sharedBusinessServices, IFormulaChangeCompositionSharedState sharedState)
    {
        _bestmixSharedBusinessServices = new BestmixSharedBusinessServices(sharedBusinessServices);
        _calculateCompositionAmountsHelper = new FormulaCalculateCompositionAmountsHelper(_bestmixSharedBusinessServices);
        _sharedState = (SharedBatchProcessingFormulaComposition)sharedState;
        _formulaHelper = new FormulaHelper(_bestmixSharedBusinessServices);
        _formulaDimensionHelper = new FormulaDimensionHelper(_bestmixSharedBusinessServices);
        _updateIncludedSubRecipesHelper = new FormulaUpdateIncludedSubRecipesHelper(_bestmixSharedBusinessServices);
        RationsLocalCache = new Dictionary<int, Ration>();
        ChangedRations = new HashSet<int>();
        MaterialsTypedIdsByRationId = new Dictionary<int, List<ReplaceMaterialChanges>>();
        MaterialConstraintsByRationId = new Dictionary<int, MaterialConstraintCollection>();
    }

    /// <summary>
    /// Rations from the last load keyed by id, and the same objects the rows were built from; the
    /// setters edit them in place and SaveChanges sends them.
    /// </summary>
    private Dictionary<int, Ration> RationsLocalCache { get; set; }

    /// <summary>
    /// Ids of rations whose constraints were touched by a replacement or by a grid edit.
    /// </summary>
    private HashSet<int> ChangedRations { get; set; }

    /// <summary>
    /// Replacement changes per ration id: on each load it starts with one entry per shared
    /// composition row and is pruned to the changes that really apply to that ration.
    /// </summary>
    private Dictionary<int, List<ReplaceMaterialChanges>> MaterialsTypedIdsByRationId { get; set; }
    /// <summary>
    /// Constraints that a replacement kept or rewrote, per ration id, passed to the row builder.
    /// </summary>
    private Dictionary<int, MaterialConstraintCollection> MaterialConstraintsByRationId { get; set; }

    /// <summary>
    /// When true and a ration has FormulateAsConcentrate set, lookups and edits go to the ration's
    /// concentrate sub-formula instead of the ration itself.
    /// </summary>
    private bool IsConcentrateForConcentrateRations => _targetCompositionTypeName == BestmixConcentratedRationType.Concentrate.Name;


    /// <summary>
    /// Builds the rows for the per-material, per-ration and per-ration-and-material views by
    /// loading the rations, normalising them, applying the replacements and handing the results to
    /// RationReplaceCompositionRowBuilder.
    /// </summary>
    public async Task<(List<BatchProcessingRationChangeCompositionPerMaterialRow> PerMaterialRows, List<BatchProcessingRationChangeCompositionPerRationRow>
        PerRationRows, List<BatchProcessingRationChangeCompositionPerRationAndMaterialRow> PerRationAndMaterialRows)> GetRationCompositionRows(
            List<NorrorelTypedId> selectedMaterials, List<ListRation> listRations, BestmixConcentratedRationType targetCompositionType,
            FormulaTranslatedEnumHelper formulaTranslatedEnumHelper, FormulaTranslatedEnumHelper formulaPercentualTranslatedEnumHelper)
    {
        // State from a previous load is dropped so edits and saves cannot mix rations from two
        // loads.
        RationsLocalCache.Clear();

        ChangedRations.Clear();

        _unitConverterComposition ??= await UnitConverterFactory.BuildUnitCompositionConverter(_bestmixSharedBusinessServices);
        _unitConverterNutrient ??= await UnitConverterFactory.BuildUnitNutrientConverter(_bestmixSharedBusinessServices);

        // Product ids are gathered into a set first; selected entries of any domain type other
        // than ingredient, recipe or product are not looked up.
        var selectedProductIds = selectedMaterials
            .Where(s => s.DomainTypeName == BestmixDomainType.Product.Name).Select(i => i.Id).ToHashSet();

        var materialTypedIdsWithCustomerIds = new List<(NorrorelTypedId NorrorelTypedId, int CustomerId)>();

        var selectedIngredients = _bestmixSharedBusinessServices.ListObjectCache.Get<ListIngredient>(selectedMaterials
            .Where(s => s.DomainTypeName == BestmixDomainType.Ingredient.Name).Select(i => i.Id));

        var selectedRecipes = _bestmixSharedBusinessServices.ListObjectCache.Get<ListRecipe>(selectedMaterials
            .Where(s => s.DomainTypeName == BestmixDomainType.Recipe.Name).Select(i => i.Id));

        var selectedProducts = _bestmixSharedBusinessServices.ListObjectCache.Get<ListProduct>(selectedProductIds).ToHashSet();

        // Each selected material is paired with its CustomerId so the lookup below can offer it
        // only to rations of that customer or of the shared customer -1.
        selectedIngredients.ForEach(i => materialTypedIdsWithCustomerIds.Add((i.GetTypedId(), i.CustomerId)));

        selectedRecipes.ForEach(r => materialTypedIdsWithCustomerIds.Add((r.GetTypedId(), r.CustomerId)));

        selectedProducts.ForEach(p => materialTypedIdsWithCustomerIds.Add((p.GetTypedId(), p.CustomerId)));

        _targetCompositionTypeName = targetCompositionType.Name;

        _selectedRations = listRations.ToList();
        _selectedMaterialsByCustomerLookup = materialTypedIdsWithCustomerIds.ToLookup(x => x.CustomerId, x => x.NorrorelTypedId);

        var rationIds = _selectedRations.Select(r => r.Id).ToList();
        // Sets the value passed to ChunkList: for 50 or fewer ids it is the id count itself, for
        // more it is the count divided by four, e.g. 120 ids give 30 and 203 ids give 50.
        var numberOfChunks = rationIds.Count > 50 ? rationIds.Count / 4 : rationIds.Count;

        var chunkedListsOfRationIds = rationIds.ChunkList(numberOfChunks).ToList();
        
        // When the split yields exactly five lists, the fifth is appended to the fourth, so four
        // requests are sent instead of five.
        if (chunkedListsOfRationIds.Count == 5)
        {
            var fifthBatch = chunkedListsOfRationIds[4].ToList();
            chunkedListsOfRationIds.RemoveAt(4);
            chunkedListsOfRationIds[3].AddRange(fifthBatch);
        }
        
        // Requests are started without being awaited one by one; the bag collects their tasks so
        // they run at the same time and are awaited together.
        var task = new ConcurrentBag<Task<FunctionResponse>>();
        
        foreach (var chunk in chunkedListsOfRationIds.AsParallel())
        {
            task.Add(_bestmixSharedBusinessServices.ExecuteFunction(ApiFunction.GetRationByFormulaCache, new Ration(),
                new FunctionArgument().WithIntList(chunk), null));
        }

        // Waits for every chunk; Task.WhenAll returns the responses in the order the tasks were
        // taken from the bag, which need not match the chunk order.
        var functionResponses = await Task.WhenAll(task);
        var rations = new List<Ration>();
        
        // Each response carries a tuple of that chunk's rations and one FormulaCache, which is
        // attached to every ration of the chunk.
        functionResponses
            .ToList().ForEach(r =>
        {
            var (rationList, formulaCache) = r.Result.Json.FromJson<(List<Ration>, FormulaCache)>();
            rationList.ForEach(ration =>
            {
                // A ration with no FormulaRelatedData gets a new one so the cache can be attached
                // and later read by CalculateVisualAmountsMain.
                ration.FormulaRelatedData ??= new FormulaRelatedData();
                ration.FormulaRelatedData.FormulaCache = formulaCache;
            });

            rations.AddRange(rationList);
        }
        );

        // Both maps are rebuilt for the freshly loaded rations; ReplaceMaterialConstraints refills
        // MaterialConstraintsByRationId.
        MaterialsTypedIdsByRationId.Clear();
        MaterialConstraintsByRationId.Clear();

        // Every composition row is turned into one change for every ration, e.g. 3 rows and 10
        // rations give 10 lists of 3 changes each; lists are keyed by ration id, not by customer.
        _sharedState.CompositionRows.ForEach(row =>
        {
            // For a product-master row the target becomes the concrete Product with
            // ReplaceWithProductId; any other row uses ReplaceWithMaterialTypedId as it stands.
            var materialTypedIdToReplaceWith =
                row.ReplaceByMaterialTypeName == BestmixDomainType.ProductMaster.Name ? NorrorelTypedId.Create(BestmixDomainType.Product, row.ReplaceWithProductId) : row.ReplaceWithMaterialTypedId;
            foreach (var rationId in rationIds)
            {
                MaterialsTypedIdsByRationId.GetOrAddValueForKey(rationId, () => new List<ReplaceMaterialChanges>(_sharedState.CompositionRows.Count))
                    .Add(new ReplaceMaterialChanges(row.MaterialTypedId, materialTypedIdToReplaceWith, false, false, row.ReplaceWithAsActiveProduct));
            }
        });


        // Normalising and computing amounts must come before the replacement, because the
        // replacement searches constraints that have already had product masters swapped for
        // active products.
        await InitializeRations(rations);

        await ReplaceMaterialsFromRations(rations);

        // The cache is filled only after replacement, so the later setters and SaveChanges work on
        // the replaced ration objects.
        RationsLocalCache = rations.ToDictionary(r => r.Id);

        return RationReplaceCompositionRowBuilder.BuildRows(
            MaterialsTypedIdsByRationId, MaterialConstraintsByRationId, rations, IsConcentrateForConcentrateRations,
            formulaTranslatedEnumHelper, formulaPercentualTranslatedEnumHelper, _bestmixSharedBusinessServices,
            _sharedState.TakeOverAmountGeneral);
    }

    /// <summary>
    /// Brings freshly loaded rations into the state the replacement expects: batch weights and
    /// dimension applied, concentrates turned into sub-recipes, product masters swapped for their
    /// active products, and absolute and visual amounts computed.
    /// </summary>
    private async Task InitializeRations(List<Ration> rations)
    {
        var helper = new BatchWeightHelper(_bestmixSharedBusinessServices);
        await helper.VisualizeBatchWeight(rations);
        
        await _formulaDimensionHelper.ApplyFormulaDimensionFromWds(rations);
        
        rations.ForEach(ration =>
        {
            // Amount conversion and concentrate replacement run here on all rations, and again per
            // ration below after ConvertConcentrate2SubRecipe and the master swap.
            SharedFormulaHelper.ConvertAmountRecipe2Amount(ration.MaterialConstraints);
            SharedFormulaHelper.ReplaceConcentrateWithSubRecipe(ration);
        });
        
        // Product master ids are collected once over all rations, without duplicates, so a single
        // server call resolves them all.
        var activeProductMaterialIds = rations
            .SelectMany(r => r.MaterialConstraints)
            .Where(c => c.IsProductMaster).Select(c => c.Id)
            .Distinct()
            .ToList();

        // Stays empty when no ration uses a product master, and then
        // ReplaceProductMasterWithActiveProduct changes nothing; the concurrent dictionary is read
        // by parallel ration tasks below.
        var productMasterToActiveProductMap = new ConcurrentDictionary<int, int>();
        
        if (activeProductMaterialIds.Any())
        {
            var functionResponse = await _bestmixSharedBusinessServices.ExecuteFunction(ApiFunction.GetActiveProductsIdsByMasterIdsByMasterIds,
                new Domain.DomainObjects.Formulas.Product(), new FunctionArgument().WithIntList(activeProductMaterialIds));
            // The response is a list of master id and active product id pairs, turned into a map
            // from master id to active product id.
            var activeProductOnly = functionResponse.Result.Json.FromJson<List<(int ProductMasterId, int ActiveProductId)>>();
            productMasterToActiveProductMap = activeProductOnly.ToConcurrentDictionary(x => x.ProductMasterId, x => x.ActiveProductId);
        }

        await _formulaHelper.ConvertConcentrate2SubRecipe(rations.Cast<Formula>().ToList());

        // With 25 or more rations up to 10 rations are processed at once; fewer run one after
        // another. Both branches run the same steps in the same order, so a change to one must
        // also be made to the other.
        if (rations.Count >= 25)
        {
            await Parallel.ForEachAsync(rations, new ParallelOptions()
            {
                MaxDegreeOfParallelism = 10
            }, async (ration, CancellationToken) =>
            {
                if (ration.MaterialConstraints.Any(c => c.IsProductMaster))
                {
                    ReplaceProductMasterWithActiveProduct(ration.MaterialConstraints, productMasterToActiveProductMap);
                }

                SharedFormulaHelper.ConvertAmountRecipe2Amount(ration.MaterialConstraints);
                SharedFormulaHelper.ReplaceConcentrateWithSubRecipe(ration);
                // Included sub-recipes are refreshed before amounts are calculated, because the
                // amount helpers work on the sub-formulas of the ration.
                await _updateIncludedSubRecipesHelper.UpdateIncludedSubRecipes(ration);
                await _calculateCompositionAmountsHelper.CalculateAmountsAbsolute(ration);
                await _calculateCompositionAmountsHelper.CalculateVisualAmountsFormulaAndSubRecipes(ration);
                _calculateCompositionAmountsHelper.CalculateVisualAmountsFormulaAbsolutePercentage(ration, ration);
                await _calculateCompositionAmountsHelper.CalculateVisualAmountsMain(ration, ration.FormulaRelatedData.FormulaCache);
            });
        }
        else
        { 
            foreach (var ration in rations)
            {
                if (ration.MaterialConstraints.Any(c => c.IsProductMaster))
                {
                    ReplaceProductMasterWithActiveProduct(ration.MaterialConstraints, productMasterToActiveProductMap);
                }

                SharedFormulaHelper.ConvertAmountRecipe2Amount(ration.MaterialConstraints);
                SharedFormulaHelper.ReplaceConcentrateWithSubRecipe(ration);
                await _updateIncludedSubRecipesHelper.UpdateIncludedSubRecipes(ration);
                await _calculateCompositionAmountsHelper.CalculateAmountsAbsolute(ration);
                await _calculateCompositionAmountsHelper.CalculateVisualAmountsFormulaAndSubRecipes(ration);
                _calculateCompositionAmountsHelper.CalculateVisualAmountsFormulaAbsolutePercentage(ration, ration);
                await _calculateCompositionAmountsHelper.CalculateVisualAmountsMain(ration, ration.FormulaRelatedData.FormulaCache);
            }
        }
    }

    /// <summary>
    /// Rewrites each entry whose material type is a product master to the active Product found in
    /// the map, and flags it as active product when the entry type supports that; masters with no
    /// map entry keep their master id.
    /// </summary>
    private void ReplaceProductMasterWithActiveProduct<T>(BlobValueCollection<T> collection, ConcurrentDictionary<int, int> productMasterToActiveProductMap)
        where T : BlobValue, IHasMaterialTypedId, IHasSetMaterial, new()
    {
        collection.Where(x => ((IHasMaterialTypeName)x).MaterialTypeName.IsProductMaster()).ForEach(x =>
        {
            if (productMasterToActiveProductMap.TryGetValue(x.MaterialTypedId.Id, out var activeProductId))
            {
                x.SetMaterial(activeProductId, BestmixDomainType.Product.Name);
                if (x is IHasIsActiveProduct hasIsActiveProduct)
                {
                    hasIsActiveProduct.IsActiveProduct = true;
                }
            }
        });
    }

    /// <summary>
    /// Applies the replacement changes to each ration: the material constraints first, then the
    /// internal, main, material-info and consolidated lists, then remarks, sequence, sub-recipes
    /// and amounts are brought up to date.
    /// </summary>
    private async Task ReplaceMaterialsFromRations(List<Ration> rations)
    {
        foreach (var ration in rations)
        {
            // Indexing throws if a ration id has no entry; GetRationCompositionRows creates an
            // entry for every loaded ration id beforehand.
            var changedMaterials = MaterialsTypedIdsByRationId[ration.Id];

            // Materials with CustomerId -1 are offered to every ration; an ILookup returns an
            // empty sequence for a missing key, so no materials at all is a valid outcome.
            var possibleMaterialsForCustomerRation = _selectedMaterialsByCustomerLookup[-1].ToList();

            // A ration of a specific customer also gets the materials selected for that customer,
            // e.g. customer 12 sees the -1 materials plus those of customer 12.
            if (ration.CustomerId != -1)
            {
                possibleMaterialsForCustomerRation = possibleMaterialsForCustomerRation.Concat(
                    _selectedMaterialsByCustomerLookup[ration.CustomerId]).ToList();
            }

            var newMaterialsTypedIdsPossibleToReplace = possibleMaterialsForCustomerRation.ToList();

            // Only changes whose source material is allowed for this ration's customer take part.
            // The other changes are removed from MaterialsTypedIdsByRationId by
            // ReplaceMaterialConstraints.
            var materialsTypedIdsPossibleToReplace = changedMaterials.Where(x => newMaterialsTypedIdsPossibleToReplace.Contains(x.SourceMaterialTypedId)).ToList();

            await ReplaceMaterialConstraints(ration, materialsTypedIdsPossibleToReplace);

            // In each list below an entry is handled only when a composition row matches it, that
            // row has a MaterialType, and the ration's change for that source is marked valid; if
            // the target already exists in the list the source entry is removed to avoid a
            // duplicate, otherwise its id and type are rewritten to the target.
            if (ration.InternalMaterialConstraints != null)
            {
                foreach (var internalConstraint in ration.InternalMaterialConstraints)
                {
                    // The list is copied with ToList so entries can be removed from the original
                    // while looping.
                    foreach (var numeratorConstraint in internalConstraint.Constraints.NumeratorConstraints.ToList())
                    {
                        var materialRow = _sharedState.CompositionRows
                            .FirstOrDefault(x => x.MaterialTypedId == numeratorConstraint.MaterialTypedId);
                        if (materialRow?.MaterialType != null && materialsTypedIdsPossibleToReplace.Any(c => c.SourceMaterialTypedId == materialRow.MaterialTypedId && c.IsTargetValid == true))
                        {
                            if (internalConstraint.Constraints.NumeratorConstraints
                                    .FirstOrDefault(x => x.MaterialTypedId == materialRow.ReplaceWithMaterialTypedId) != null)
                            {
                                internalConstraint.Constraints.NumeratorConstraints.Remove(numeratorConstraint);
                            }
                            else
                            {
                                numeratorConstraint.Id = materialRow.ReplaceWithMaterialTypedId.Id;
                                numeratorConstraint.MaterialTypeName = materialRow.ReplaceWithMaterialTypedId.DomainTypeName;
                            }
                        }
                    }
                }
            }

            if (ration.MainMaterialConstraints != null)
            {
                foreach (var mainMaterialConstraint in ration.MainMaterialConstraints.ToList())
                {
                    var materialRow = _sharedState.CompositionRows
                        .FirstOrDefault(x => x.MaterialTypedId == mainMaterialConstraint.MaterialTypedId);
                    if (materialRow?.MaterialType != null && materialsTypedIdsPossibleToReplace.Any(c => c.SourceMaterialTypedId == materialRow.MaterialTypedId && c.IsTargetValid == true))
                    {
                        if (ration.MainMaterialConstraints
                                .FirstOrDefault(x => x.MaterialTypedId == materialRow.ReplaceWithMaterialTypedId) != null)
                        {
                            ration.MainMaterialConstraints.Remove(mainMaterialConstraint);
                        }
                        else
                        {
                            mainMaterialConstraint.Id = materialRow.ReplaceWithMaterialTypedId.Id;
                            mainMaterialConstraint.MaterialTypeName = materialRow.ReplaceWithMaterialTypedId.DomainTypeName;
                        }
                    }
                }
            }

            if (ration.FormulaMaterialInfos != null)
            {
                foreach (var materialInfoConstraint in ration.FormulaMaterialInfos.ToList())
                {
                    var materialRow = _sharedState.CompositionRows
                        .FirstOrDefault(x => x.MaterialTypedId == materialInfoConstraint.MaterialTypedId);
                    if (materialRow?.MaterialType != null && materialsTypedIdsPossibleToReplace.Any(c => c.SourceMaterialTypedId == materialRow.MaterialTypedId && c.IsTargetValid == true))
                    {
                        if (ration.FormulaMaterialInfos
                                .FirstOrDefault(x => x.MaterialTypedId == materialRow.ReplaceWithMaterialTypedId) != null)
                        {
                            ration.FormulaMaterialInfos.Remove(materialInfoConstraint);
                        }
                        else
                        {
                            materialInfoConstraint.Id = materialRow.ReplaceWithMaterialTypedId.Id;
                            materialInfoConstraint.MaterialTypeName = materialRow.ReplaceWithMaterialTypedId.DomainTypeName;
                        }
                    }
                }
            }
            if (ration.ConsolidatedMaterialConstraints != null)
            {
                foreach (var consolidatedConstraint in ration.ConsolidatedMaterialConstraints.ToList())
                {
                    var materialRow = _sharedState.CompositionRows
                        .FirstOrDefault(x => x.MaterialTypedId == consolidatedConstraint.MaterialTypedId);
                    if (materialRow?.MaterialType != null && materialsTypedIdsPossibleToReplace.Any(c => c.SourceMaterialTypedId == materialRow.MaterialTypedId && c.IsTargetValid == true))
                    {
                        if (ration.ConsolidatedMaterialConstraints
                                .FirstOrDefault(x => x.MaterialTypedId == materialRow.ReplaceWithMaterialTypedId) != null)
                        {
                            ration.ConsolidatedMaterialConstraints.Remove(consolidatedConstraint);
                        }
                        else
                        {
                            consolidatedConstraint.Id = materialRow.ReplaceWithMaterialTypedId.Id;
                            consolidatedConstraint.MaterialTypeName = materialRow.ReplaceWithMaterialTypedId.DomainTypeName;
                        }
                    }
                }
            }

            // Remarks about the replaced source materials are removed, followed by sensitivity
            // data that no longer fits the new composition.
            ClearCompositionRemarks(ration, materialsTypedIdsPossibleToReplace);

            ration.SensitivityData.Clear();

            // Sequence, included sub-recipes and the unused-material cleanup are applied before
            // amounts are recalculated, so CalculateAmounts sees the final composition.
            _formulaHelper.SetMaterialConstraintsSequence(ration, useSequence: true);
            
            await _updateIncludedSubRecipesHelper.UpdateIncludedSubRecipes(ration);
            
            SharedFormulaHelper.CleanupUnusedMaterials(ration);

            // Entries of the ration and its sub-formulas that have no absolute amount get
            // AmountOnBase, so later sums do not meet null.
            ReplaceCompositionNullValuesFromInsertedRations(ration);
            
            await _calculateCompositionAmountsHelper.CalculateAmounts(ration);
        }
    }

    /// <summary>
    /// Removes the composition remarks of every replaced source material, from the concentrate
    /// sub-formula in concentrate mode and from the ration otherwise.
    /// </summary>
    private void ClearCompositionRemarks(Ration ration, List<ReplaceMaterialChanges> materialsTypedIdsPossibleToReplace)
    {
        Formula formula = ration.FormulateAsConcentrate && IsConcentrateForConcentrateRations
            ? (Formula)ration.IncludedSubFormulas.First(x => x.IsConcentrate)
            : ration;
        var materialTypedIds = materialsTypedIdsPossibleToReplace.Select(x => x.SourceMaterialTypedId).ToHashSet();
                    
        // The remark list is copied before filtering so removing from it during the loop is
        // allowed.
        foreach (var remark in formula.CompositionRemark.ToList().Where(remark => materialTypedIds.Contains(remark.MaterialTypedId)))
        {
            formula.CompositionRemark.Remove(remark);
        }

    }

    private void ReplaceCompositionNullValuesFromInsertedRations(Formula formula)
    {
        ReplaceCompositionNullValuesFromInsertedRations(formula, formula);
    }

    /// <summary>
    /// Walks the composition recursively: every recipe-based entry leads into its sub-formula,
    /// found through the main formula, and each entry at every level gets AmountOnBase when
    /// AmountAbsolute is null.
    /// </summary>
    private void ReplaceCompositionNullValuesFromInsertedRations(Formula mainFormula, Formula formula)
    {
        foreach (var composition in formula.Composition)
        {
            if (composition.IsRecipeBase)
            {
                var subFormula = mainFormula.GetSubFormula((NorrorelTypedId)composition.MaterialTypedId);
                ReplaceCompositionNullValuesFromInsertedRations(mainFormula, subFormula as Formula);
            }

            composition.AmountAbsolute ??= composition.AmountOnBase;
        }
    }
    
    /// <summary>
    /// Applies one ration's allowed changes to its material constraints, records the outcome on
    /// each change, prunes the ration's change list and refreshes visual values of the constraints
    /// it touched.
    /// </summary>
    private async Task ReplaceMaterialConstraints(Ration ration, List<ReplaceMaterialChanges> materialsToChangeInComposition)
    {
        var materialConstraintsToVisualize = new List<MaterialConstraint>();

        var missingSourceMaterials = new HashSet<ReplaceMaterialChanges>();

        // The collection for this ration is created on first use and gathers each kept or
        // rewritten constraint for the row builder.
        var materialConstraints = MaterialConstraintsByRationId.GetOrAddValueForKey(ration.Id, () => new MaterialConstraintCollection());

        foreach (var materialToChangeInComposition in materialsToChangeInComposition)
        {
            MaterialConstraint? sourceMaterialConstraint, targetMaterialConstraint = null;
            
            // In concentrate mode both source and target are searched in the concentrate
            // sub-formula, passing true to Find; otherwise the ration's own constraints are
            // searched.
            if (ration.FormulateAsConcentrate && IsConcentrateForConcentrateRations)
            {
                var subConcentrateRecipe = ration.IncludedSubFormulas.First(x => x.IsConcentrate);

                targetMaterialConstraint = (subConcentrateRecipe as Formula)!.MaterialConstraints.Find(materialToChangeInComposition.TargetMaterialTypedId, true);

                sourceMaterialConstraint = (subConcentrateRecipe as Formula)!.MaterialConstraints.Find(materialToChangeInComposition.SourceMaterialTypedId, true);
            }
            else
            {
                targetMaterialConstraint = ration.MaterialConstraints.Find(materialToChangeInComposition.TargetMaterialTypedId);

                sourceMaterialConstraint = ration.MaterialConstraints.Find(materialToChangeInComposition.SourceMaterialTypedId);
            }
            
            if (sourceMaterialConstraint != null)
            {
                // When the target is already present it is kept and switched on, and the source
                // constraint is removed, so the ration ends up with one constraint for the target.
                if (targetMaterialConstraint != null)
                {
                    materialConstraintsToVisualize.Add(targetMaterialConstraint);

                    targetMaterialConstraint.Use = true;

                    targetMaterialConstraint.IsActiveProduct = materialToChangeInComposition.TargetIsActiveProduct;

                    // Source and target can be the same object, e.g. when a material is replaced
                    // by itself; removing it then would lose the constraint.
                    if (sourceMaterialConstraint != targetMaterialConstraint) // Don't want to delete if they are the same object
                    {
                        if (ration.FormulateAsConcentrate && IsConcentrateForConcentrateRations)
                        {
                            var subConcentrateRecipe = ration.IncludedSubFormulas.First(x => x.IsConcentrate);

                            // The source is removed by index from the same collection it was found
                            // in.
                            var index = ((Formula)subConcentrateRecipe).MaterialConstraints.IndexOf(sourceMaterialConstraint);

                            ((Formula)subConcentrateRecipe).MaterialConstraints.RemoveAt(index);
                        }
                        else
                        {
                            var index = ration.MaterialConstraints.IndexOf(sourceMaterialConstraint);

                            ration.MaterialConstraints.RemoveAt(index);
                        }
                    }

                    // Both flags are set because an existing target needs no product-link check.
                    materialToChangeInComposition.TargetExists = true;

                    materialToChangeInComposition.IsTargetValid = true;

                    materialConstraints.Add(targetMaterialConstraint);
                }
                else
                {
                    // Only a Product target needs the linked-product check; an ingredient or
                    // recipe target is valid without a server call.
                    var isValid = materialToChangeInComposition.TargetMaterialTypedId.IsProduct() == false ||
                                  await ValidateLinkedProducts(ration, materialToChangeInComposition);

                    if (isValid)
                    {

                        // A valid target takes over the source constraint in place, keeping its
                        // limits and amounts while the material identity changes.
                        sourceMaterialConstraint.MaterialTypeName = materialToChangeInComposition.TargetMaterialTypedId.DomainTypeName;
                        sourceMaterialConstraint.Id = materialToChangeInComposition.TargetMaterialTypedId.Id;

                        // The collection's key map is cleared after the entry's id and type
                        // change.
                        ration.MaterialConstraints.ClearDomainKeyMap();

                        // Enzyme type, availability, command links and overwrite flags are reset,
                        // since they belonged to the source material.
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
                        var materialConstraint = sourceMaterialConstraint.Clone();
                    
                        materialConstraint.MaterialTypeName = materialToChangeInComposition.TargetMaterialTypedId.DomainTypeName;
                        materialConstraint.Id = materialToChangeInComposition.TargetMaterialTypedId.Id;
                    
                        materialConstraint.EnzymeTypeName = EnzymeType.Unknown.Name;
                        materialConstraint.UserAvailable = null;
                        materialConstraint.IsActiveProduct = materialToChangeInComposition.TargetIsActiveProduct;
                    
                        materialConstraint.LimitsCommandId = null;
                        materialConstraint.IsLimitsFrameworkValueOverwritten = false;
                        materialConstraint.MinMaxCommandId = null;
                        materialConstraint.IsMinMaxFrameworkValueOverwritten = false;

                        materialConstraints.Add(sourceMaterialConstraint);
                    
                        materialConstraintsToVisualize.Add(sourceMaterialConstraint);
                    }
                    
                    // Records the check result; a false value stops the other lists in
                    // ReplaceMaterialsFromRations and SaveChanges from applying this change.
                    materialToChangeInComposition.IsTargetValid = isValid;
                }

                // A ration counts as changed as soon as any change found its source material,
                // whatever the validation outcome.
                ChangedRations.Add(ration.Id);
            }
            else
            {
                // Changes whose source material is not in this ration are set aside and removed
                // from the ration's change list below.
                missingSourceMaterials.Add(materialToChangeInComposition);
            }
        }

        // Changes whose source material is absent from this ration or not allowed for it are
        // dropped, so the row builder and SaveChanges see only real replacements.
        MaterialsTypedIdsByRationId[ration.Id].RemoveAll(x => missingSourceMaterials.Contains(x) || !materialsToChangeInComposition.Contains(x));

        // Visual values are recomputed from stored values for each constraint kept or rewritten
        // above.
        UpdateVisualValuesOfComposition(ration, materialConstraintsToVisualize);
    }

    /// <summary>
    /// Decides whether a Product target may enter the ration: it is refused when it is an active
    /// product whose master is linked to the ration's concentrate recipe, or when the ration
    /// already uses the target's product master through another material.
    /// </summary>
    private async Task<bool> ValidateLinkedProducts(Ration ration, ReplaceMaterialChanges materialChanges)
    {
        var replaceCompositionType = _sharedState.ConcentrateRationCompositionType;

        var isConcentrateInComposition = replaceCompositionType == BestmixConcentratedRationType.Concentrate.Name;

        var wds = new WorkingDataSet(_bestmixSharedBusinessServices.Context);
        
        var existingProductMasterIds = new List<int>();
        var recipeLinkedProductMasters = new List<RecipeProductMaster>();

        // Concentrate masters are asked for only when the shared composition type is Concentrate
        // and the ration is formulated as concentrate.
        var isConcentrate = isConcentrateInComposition && ration.FormulateAsConcentrate;
        
        if (ration.ConcentrateRecipeId.HasValue)
        {
            recipeLinkedProductMasters.AddRange(await GetRecipeLinkedProductMasters(new[] { ration.ConcentrateRecipeId.Value }));
        }
        
        // Two server calls are made per validated change, one for recipe links when a concentrate
        // recipe is set and one for the masters already present.
        existingProductMasterIds.AddRange(await GetExistingProductMasterIdsForRationId(ration.Id, wds.DimensionId, isConcentrate));

        var targetListProduct = _bestmixSharedBusinessServices.ListObjectCache.Get<ListProduct>(materialChanges.TargetMaterialTypedId.Id);
        var targetListProductMaster = _bestmixSharedBusinessServices.ListObjectCache.Get<ListProduct>(targetListProduct.ProductMasterId);

        if (materialChanges.SourceMaterialTypedId.IsProduct())
        {
            var sourceListProduct =
                _bestmixSharedBusinessServices.ListObjectCache.Get<ListProduct>(materialChanges.SourceMaterialTypedId.Id);
            
            // The source product's own master is removed because the source is being replaced;
            // List.Remove drops one occurrence. E.g. masters {7, 9} with source master 7 leave
            // {9}: a target of master 9 is refused, one of master 7 passes.
            existingProductMasterIds.Remove(sourceListProduct.ProductMasterId);
        }

        if (materialChanges.TargetIsActiveProduct && recipeLinkedProductMasters.Any(x => x.ProductMasterId == targetListProductMaster.Id))
        {
            return false;
        }

        if (existingProductMasterIds.Any(x => x == targetListProductMaster.Id))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Asks the server for the product master ids used by one ration in the given dimension, for
    /// its concentrate part when forConcentrate is true.
    /// </summary>
    private async Task<List<int>> GetExistingProductMasterIdsForRationId(int rationId, int? dimensionId, bool forConcentrate)
    {
        var arg = new GetProductMasterIdsForRationIdsArg(dimensionId, new HashSet<int> { rationId }, forConcentrate);
        var result = await _bestmixSharedBusinessServices.ExecuteFunction(ApiFunction.GetProductMasterIdsForRationIds, new Ration(),
            arg);

        return result.Result.Json.FromJson<List<int>>();
    }
    
    /// <summary>
    /// Asks the server for the product master links of the given concentrate recipes.
    /// </summary>
    private async Task<List<RecipeProductMaster>> GetRecipeLinkedProductMasters(IEnumerable<int> concentrateRecipeIds)
    {
        var arg = new FunctionArgument().WithIntList(concentrateRecipeIds);

        var result = await _bestmixSharedBusinessServices.ExecuteFunction(ApiFunction.GetRecipeProductMasterLinks,
            new ProductMaster(), arg);

        return result.Result.Json.FromJson<List<RecipeProductMaster>>();
    }

    /// <summary>
    /// Sets a new constraint type on one material of a cached ration and recomputes its stored
    /// minimum, maximum, limits and root bounds from the unchanged visual values with the new
    /// type's factor, e.g. visual 5 with factor 100 stores 0.05.
    /// </summary>
    public void SetMaterialConstraintType(int rationId, NorrorelTypedId materialTypedId, string constraintTypeName)
    {
        var ration = RationsLocalCache.GetValueForKey(rationId);
        MaterialConstraint? materialConstraint = null;

        // In concentrate mode the constraint is matched in the concentrate sub-formula by id or
        // CloneFromId, with the same material type and IsConcentrate set.
        if (ration.FormulateAsConcentrate && IsConcentrateForConcentrateRations)
        {
            materialConstraint = ((Formula)ration.IncludedSubFormulas
                .First(x => x.IsConcentrate))
                .MaterialConstraints.FirstOrDefault(p =>
                    (p.Id == materialTypedId.Id || p.CloneFromId == materialTypedId.Id) && p.MaterialTypeName == materialTypedId.DomainTypeName &&
                    p.IsConcentrate);
        }
        else
        {
            materialConstraint = ration.MaterialConstraints.Find(materialTypedId);
        }

        // The type is set before the factor is taken, because the factor depends on the constraint
        // type.
        materialConstraint.ConstraintTypeName = constraintTypeName;

        var factorToMultiplyBy = MaterialConstraintFactorApplied100(ration, materialConstraint.ConstraintType);

        materialConstraint.Minimum = materialConstraint.VisualMinimum / factorToMultiplyBy;

        materialConstraint.Maximum = materialConstraint.VisualMaximum / factorToMultiplyBy;

        materialConstraint.LowerLimit = materialConstraint.VisualLowerLimit / factorToMultiplyBy;

        materialConstraint.UpperLimit = materialConstraint.VisualUpperLimit / factorToMultiplyBy;

        materialConstraint.RootMinimum = materialConstraint.VisualRootMinimum / factorToMultiplyBy;

        materialConstraint.RootMaximum = materialConstraint.VisualRootMaximum / factorToMultiplyBy;

        ChangedRations.Add(rationId);
    }

    /// <summary>
    /// Public entry for grid edits; it returns the task of the private method directly.
    /// </summary>
    public Task SetFormulaMaterialValueTask(string fieldName, List<RowCellValue> listRowCellArg)
    {
        return SetFormulaMaterialValue(fieldName, listRowCellArg);
    }

    /// <summary>
    /// Writes one grid edit per cell into the matching constraint of a cached ration: the visual
    /// value is stored as entered and the stored value is the visual value divided by the factor.
    /// </summary>
    private async Task SetFormulaMaterialValue(string fieldName, List<RowCellValue> listRowCellArg)
    {
        foreach (var rowCellValue in listRowCellArg)
        {
            var rationId = 0;
            NorrorelTypedId? materialTypedId = null;

            // All three row types carry FormulaId and MaterialTypedId; any other row type leaves
            // the ration id at 0 and the material id null.
            if (rowCellValue.CurrentRow is BatchProcessingRationChangeCompositionPerRationAndMaterialRow perRationAndMaterialRow)
            {
                rationId = perRationAndMaterialRow.FormulaId;
                materialTypedId = perRationAndMaterialRow.MaterialTypedId;
            }
            else if (rowCellValue.CurrentRow is BatchProcessingRationChangeCompositionPerMaterialRow perMaterialRow)
            {
                rationId = perMaterialRow.FormulaId;
                materialTypedId = perMaterialRow.MaterialTypedId;
            }
            else if (rowCellValue.CurrentRow is BatchProcessingRationChangeCompositionPerRationRow perRationRow)
            {
                rationId = perRationRow.FormulaId;
                materialTypedId = perRationRow.MaterialTypedId;
            }

            var ration = RationsLocalCache.GetValueForKey(rationId);
            MaterialConstraint? materialConstraint = null;

            if (ration.FormulateAsConcentrate && IsConcentrateForConcentrateRations)
            {
                materialConstraint = ((Formula)ration.IncludedSubFormulas
                    .First(x => x.IsConcentrate))
                    .MaterialConstraints.FirstOrDefault(p =>
                        (p.Id == materialTypedId.Id || p.CloneFromId == materialTypedId.Id) && p.MaterialTypeName == materialTypedId.DomainTypeName &&
                        p.IsConcentrate);
            }
            else
            {
                materialConstraint = ration.MaterialConstraints.Find(materialTypedId);
            }

            var value = rowCellValue.CellValue;
            // The factor is taken from the constraint's current type, so a type change must go
            // through SetMaterialConstraintType first.
            var factorToMultiplyBy = MaterialConstraintFactorApplied100(ration, materialConstraint.ConstraintType);

            switch (fieldName)
            {
                case nameof(Domain.Blobs.MaterialConstraint.VisualMinimum):
                    // E.g. an entered minimum of 5 with factor 100 gives Minimum 0.05.
                    materialConstraint.VisualMinimum = (double?)value;
                    materialConstraint.Minimum = (double?)value / factorToMultiplyBy;
                    break;
                case nameof(Domain.Blobs.MaterialConstraint.VisualMaximum):
                    materialConstraint.Maximum = (double?)value / factorToMultiplyBy;

                    materialConstraint.VisualMaximum = materialConstraint.Maximum * factorToMultiplyBy;
                    break;
                case nameof(Domain.Blobs.MaterialConstraint.VisualLowerLimit):
                    materialConstraint.VisualLowerLimit = (double?)value;
                    materialConstraint.LowerLimit = (double?)value / factorToMultiplyBy;
                    break;
                case nameof(Domain.Blobs.MaterialConstraint.VisualUpperLimit):
                    materialConstraint.VisualUpperLimit = (double?)value;
                    materialConstraint.UpperLimit = (double?)value / factorToMultiplyBy;
                    break;
                // Use is a flag and is copied without conversion.
                case nameof(Domain.Blobs.MaterialConstraint.Use):
                    materialConstraint.Use = (bool)value;
                    break;
                default:
                    // Only the four visual bounds and Use can be edited; any other field name
                    // throws.
                    throw new Exception("Unsupported fieldName");
            }

            ChangedRations.Add(rationId);
        }

        await Task.CompletedTask;
    }

    /// <summary>
    /// Inverse of the grid edits: each visual bound equals the stored bound times the factor, e.g.
    /// Minimum 0.05 with factor 100 shows as 5.
    /// </summary>
    private void UpdateVisualValuesOfComposition(Formula ration, IEnumerable<MaterialConstraint> materialsToReplaceToComposition)
    {
        foreach (var material in materialsToReplaceToComposition)
        {
            var factorToMultiplyBy = MaterialConstraintFactorApplied100(ration, material.ConstraintType);

            material.VisualMinimum = material.Minimum * factorToMultiplyBy;

            material.VisualMaximum = material.Maximum * factorToMultiplyBy;

            material.VisualLowerLimit = material.LowerLimit * factorToMultiplyBy;

            material.VisualUpperLimit = material.UpperLimit * factorToMultiplyBy;

            material.VisualRootMinimum = material.RootMinimum * factorToMultiplyBy;

            material.VisualRootMaximum = material.RootMaximum * factorToMultiplyBy;
        }
    }

    /// <summary>
    /// Gives the factor between stored and visual values: the base factor, times 100 when the
    /// ration applies factor 100 to its composition and the constraint type is an absolute or
    /// dry-matter one, e.g. a base factor of 2 becomes 200; a null result falls back to 1.
    /// </summary>
    private double MaterialConstraintFactorApplied100(Formula ration, BestmixFormulaMaterialConstraintType constraintType)
    {
        var factor = MaterialConstraintFactor(ration, constraintType);

        return ApplyFactor100(ration.ApplyFactor100ToComposition, factor, constraintType.IsAbsOrDmConstraint()) ?? 1;
    }

    /// <summary>
    /// Multiplies by 100 only when all three conditions hold and the value is not null; otherwise
    /// the value is returned unchanged, null included.
    /// </summary>
    private double? ApplyFactor100(bool applyFactor100ToComposition, double? visualAmount, bool apply = true)
    {
        if (apply && visualAmount is not null && applyFactor100ToComposition)
        {
            return visualAmount * 100;
        }

        return visualAmount;
    }

    /// <summary>
    /// Delegates to FormulaCompositionDisplayHelper with callbacks for reference conversion,
    /// percentual state and display factor, all bound to this ration and this helper's unit
    /// converters.
    /// </summary>
    private double MaterialConstraintFactor(Formula ration, BestmixFormulaMaterialConstraintType bestmixFormulaMaterialConstraintType)
    {
        return FormulaCompositionDisplayHelper.MaterialConstraintFactor(bestmixFormulaMaterialConstraintType,
            value => FormulaCompositionDisplayHelper.ConvertReferenceValueFromBase(ration, _unitConverterNutrient, value),
            () => ration.IsPercentual, () => ApplyCompositionDisplayFactor(ration, ration), _unitConverterComposition);
    }
    
    private double ApplyCompositionDisplayFactor(Formula mainFormula, Formula formula)
    {
        return FormulaCompositionDisplayHelper.ApplyCompositionDisplayFactor(mainFormula, formula);
    }


    /// <summary>
    /// Saves every cached ration that has at least one view row whose result is not NoAction, after
    /// merging replaced composition entries; returns true when there is nothing to save or every
    /// chunk succeeds.
    /// </summary>
    public async Task<bool> SaveChanges(List<BatchProcessingRationChangeCompositionPerRationRow> viewPerRationRows)
    {
        // Rows are grouped by ration; a row's FormulaId must exist in RationsLocalCache from the
        // last load, or the indexer throws.
        var changedAndNotNoActionRations = viewPerRationRows.GroupBy(x => x.FormulaId).ToDictionary(x => x.Key, x => x.ToList())
            .Where(x => x.Value.Any(a => a.ChangeCompositionResultName != BestmixChangeCompositionResult.NoAction.Name
            )).Select(x => RationsLocalCache[x.Key]).ToList();

        if (changedAndNotNoActionRations.Count == 0)
        {
            return true;
        }

        // Take-over flags are kept per ration and material, to be found for each change's target
        // below.
        var materialsWithTakeOverAmount = new List<(int FormulaId, NorrorelTypedId MaterialTypedId, bool TakeOverAmount)>(viewPerRationRows.Count);
        viewPerRationRows.ForEach(r => materialsWithTakeOverAmount.Add((r.FormulaId, r.MaterialTypedId, r.TakeOverAmount)));

        // Rations are sent in chunks of 100, one save call per chunk, sequentially; a failed chunk
        // does not stop the later ones.
        var changedAndNotNoActionRationsSubLists = changedAndNotNoActionRations.ChunkList(100).ToList();

        var responses = new List<FunctionResponse>();
        
        foreach (var changedAndNotNoActionRationsSubList in changedAndNotNoActionRationsSubLists)
        {
            foreach (var ration in changedAndNotNoActionRationsSubList)
            {
                var replaceMaterialChanges = MaterialsTypedIdsByRationId[ration.Id];

                // The formula cache attached during loading is set to null before the ration is
                // sent.
                ration.FormulaRelatedData.FormulaCache = null;

                replaceMaterialChanges.ForEach(x =>
                {
                    CompositionValue? compositionToReplace;

                    // The composition entry of the source material is looked up in the concentrate
                    // sub-formula in concentrate mode and in the ration otherwise.
                    if (ration.FormulateAsConcentrate && IsConcentrateForConcentrateRations)
                    {
                        compositionToReplace = ((Formula)ration.IncludedSubFormulas
                                .First(p => p.IsConcentrate)).Composition
                            .FirstOrDefault(p => p.MaterialTypedId == x.SourceMaterialTypedId);
                    }
                    else
                    {
                        compositionToReplace = ration.Composition.Find(x.SourceMaterialTypedId);
                    }

                    // Only a found source entry whose change passed validation is rewritten; other
                    // changes leave the composition untouched.
                    if (compositionToReplace != null && x.IsTargetValid == true)
                    {
                        CompositionValue? compositionValueToMergeInto;
                        MaterialConstraint? materialConstraint;

                        if (ration.FormulateAsConcentrate && IsConcentrateForConcentrateRations)
                        {
                            var subRationConcentrateRecipe = (Formula)ration.IncludedSubFormulas.First(p => p.IsConcentrate);

                            compositionValueToMergeInto = subRationConcentrateRecipe.Composition.Find(x.TargetMaterialTypedId, true);

                            materialConstraint = subRationConcentrateRecipe.MaterialConstraints.Find(x.TargetMaterialTypedId, true);
                        }
                        else
                        {
                            compositionValueToMergeInto = ration.Composition.Find(x.TargetMaterialTypedId);

                            materialConstraint = ration.MaterialConstraints.Find(x.TargetMaterialTypedId);
                        }

                        // The source entry becomes the target material, taking the active product
                        // flag from the target's constraint when one exists.
                        compositionToReplace.MaterialTypeName = x.TargetMaterialTypedId.DomainTypeName;
                        compositionToReplace.Id = x.TargetMaterialTypedId.Id;

                        if (materialConstraint != null)
                        {
                            compositionToReplace.IsActiveProduct = materialConstraint.IsActiveProduct;
                        }

                        compositionToReplace.Not100Percent = false;

                        // Reference values are cleared when either side is an ingredient.
                        if (x.SourceMaterialTypedId.IsIngredient() || x.TargetMaterialTypedId.IsIngredient())
                        {
                            compositionToReplace.ClearReferenceValues();
                        }

                        // FirstOrDefault on a tuple list yields a default tuple when nothing
                        // matches, so a missing view row means TakeOverAmount false.
                        var takeOverAmount = materialsWithTakeOverAmount.FirstOrDefault(p => p.FormulaId == ration.Id && (p.MaterialTypedId == x.TargetMaterialTypedId))
                            .TakeOverAmount;

                        // When the target already has an entry its amount is merged into the
                        // source entry, which then replaces it: with take-over, 3 and 5 give 8,
                        // without it the target's 5 is kept, and a null source amount counts as 0.
                        if (compositionValueToMergeInto != null)
                        {
                            if (compositionValueToMergeInto.AmountAbsolute is not null)
                            {
                                compositionToReplace.AmountAbsolute = takeOverAmount ?
                                    (compositionToReplace.AmountAbsolute ?? 0) + compositionValueToMergeInto.AmountAbsolute :
                                    compositionValueToMergeInto.AmountAbsolute;
                            }

                            if (ration.FormulateAsConcentrate && IsConcentrateForConcentrateRations)
                            {
                                ((Formula)ration.IncludedSubFormulas.First(r => r.IsConcentrate)).Composition
                                    .Remove(compositionValueToMergeInto);
                            }
                            else
                            {
                                ration.Composition.Remove(compositionValueToMergeInto);
                            }
                        }
                        else
                        {
                            // With no existing target entry, the source amount is kept only when
                            // take-over is set; otherwise it becomes 0.
                            if (!takeOverAmount)
                            {
                                compositionToReplace.AmountAbsolute = 0;
                            }
                        }
                    }
                });
            }

            // The chunk is sent as JSON together with a true flag in the function argument.
            var functionResponse = 
                await _bestmixSharedBusinessServices.ExecuteFunction(ApiFunction.BatchProcessingRationChangeCompositionSave, new Ration(),
                    new FunctionArgument().WithJsonObject(changedAndNotNoActionRationsSubList).WithBool(true));
            
            responses.Add(functionResponse);
        }
        
        // Failure reasons of all failed chunks are joined line by line and used for the failure
        // response.
        var saveFailedMessages = responses.Any(r => r.Success == false) ? string.Join(Environment.NewLine, responses.Where(r => r.Success == false).Select(r => r.ReasonFailure)) : null;
        var functionResponseMessages = responses.All(r => r.Success) ? FunctionResponse.Ok() : FunctionResponse.Fail(saveFailedMessages.AsToken(), NorrorelTranslateToken.MsgBox_SaveFailedTitle);

        return functionResponseMessages.Success;
    }
}
