/*
 * Loads the rations and selected materials used by a batch composition change, and saves changed
 * rations back to the server. PrepareAndFetchData reads the selected ingredients, recipes and
 * products from the list cache and groups them by customer. It then fetches the rations in one or
 * two server calls, attaches each batch's formula cache, and prepares the rations through
 * InitializeRations. When new materials are to be added, it also fetches recipe-to-product-master
 * links. SaveChanges sends stripped copies of the changed rations chunk by chunk and reports one
 * overall success flag.
 */
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.SharedFunctions;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.BatchProcessing.FormulaChangeComposition;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Swing.Constraints;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.Helpers;
using Norrorel.Framework.Blobs;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System;

namespace Bestmix.Frontend.ViewModels.Helpers.BatchProcessingPerf.ChangeComposition.RationComposition;

public static class RationChangeCompositionDataHelper
{
    /// <summary>
    /// The returned data holds the prepared rations, a per-customer lookup of selected material
    /// ids, and a recipe-to-product-master map, which is null when addNewMaterials is false.
    /// </summary>
    public static async Task<RationChangeCompositionData> PrepareAndFetchData(
        List<NorrorelTypedId> selectedMaterials, List<ListRation> listRations,
        BestmixSharedBusinessServices bestmixSharedBusinessServices, FormulaHelper formulaHelper,
        bool addNewMaterials)
    {

        var materialTypedIdsWithCustomerIds = new List<(NorrorelTypedId, int)>();
        
        // Each of the three cache queries takes only the selected ids of its own domain type, so
        // selected ids of any other type are dropped.
        var ingredients = bestmixSharedBusinessServices.ListObjectCache
            .Get<ListIngredient>(selectedMaterials
                .Where(s => s.DomainTypeName == Bestmix.Domain.DomainTypes.BestmixDomainType.Ingredient.Name)
                .Select(i => i.Id)
                .ToList());
        
        var recipes = bestmixSharedBusinessServices.ListObjectCache
            .Get<ListRecipe>(selectedMaterials
                .Where(s => s.DomainTypeName == Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe.Name)
                .Select(i => i.Id)
                .ToList());
        
        var products = bestmixSharedBusinessServices.ListObjectCache
            .Get<ListProduct>(selectedMaterials
                .Where(s => s.DomainTypeName == Bestmix.Domain.DomainTypes.BestmixDomainType.Product.Name)
                .Select(i => i.Id)
                .ToList());
        ingredients.ForEach(i =>
        {
            materialTypedIdsWithCustomerIds.Add((i.GetTypedId(), i.CustomerId));
        });

        recipes.ForEach(r =>
        {
            materialTypedIdsWithCustomerIds.Add((r.GetTypedId(), r.CustomerId));
        });

        products.ForEach(p =>
        {
            materialTypedIdsWithCustomerIds.Add((p.GetTypedId(), p.CustomerId));
        });

        
        // Keyed by customer id: ingredient 5 and product 9 of customer 1 give lookup[1] =
        // {ingredient 5, product 9}, and a customer with no selection yields an empty sequence.
        var selectedMaterialsByCustomerLookup =
            materialTypedIdsWithCustomerIds.ToLookup(x => x.Item2, x => x.Item1);


        var rationIdsForCalculation = listRations.Select(r => r.Id).ToList();

        // Above 100 rations the ids are split into two halves. For 250 that gives batches of 125
        // and 125, and for 101 it gives 50 and 51. A count of 100 or less stays one batch, and
        // zero rations still sends one empty batch.
        var formulaBatchSize = rationIdsForCalculation.Count > 100
            ? rationIdsForCalculation.Count / 2
            : rationIdsForCalculation.Count;
        var formulaBatches = new List<List<int>>
        {
            rationIdsForCalculation.Take(formulaBatchSize).ToList()
        };
        if (formulaBatchSize != rationIdsForCalculation.Count)
        {
            formulaBatches.Add(rationIdsForCalculation.Skip(formulaBatchSize).ToList());
        }

        // Responses are collected in a ConcurrentBag, whose enumeration order is unspecified, so
        // the final ration list need not follow the order of listRations.
        var bagOfTaskFunctions = new ConcurrentBag<Task<FunctionResponse>>();


        foreach (var formulaBatch in formulaBatches.AsParallel())
        {
            bagOfTaskFunctions.Add(bestmixSharedBusinessServices.ExecuteFunction(ApiFunction.GetRationByFormulaCache,
                new Ration(), new FunctionArgument().WithIntList(formulaBatch)));
        }

        var internalRationFunctionResponses = await Task.WhenAll(bagOfTaskFunctions);

        var rations = new List<Ration>();
        internalRationFunctionResponses.ToList().ForEach(r =>
            {
                // Each response carries a tuple of its rations and one formula cache. Every ration
                // in that batch is given the same cache, and FormulaRelatedData is created first
                // if it is missing.
                var result = r.Result.Json.FromJson<(List<Ration>, FormulaCache)>();
                result.Item1.ForEach(ration =>
                {
                    ration.FormulaRelatedData ??= new FormulaRelatedData();
                    ration.FormulaRelatedData.FormulaCache = result.Item2;
                });

                rations.AddRange(result.Item1);
            }
        );

        // Preparation runs before the product master lookup, which reads ConcentrateRecipeId from
        // the initialized rations.
        await InitializeRations(rations, bestmixSharedBusinessServices, formulaHelper);

        var productMasterIdsForConcentrateRecipes = addNewMaterials
            ? await GetProductMasterIdsForConcentrateRecipes(rations, bestmixSharedBusinessServices)
            : null;

        return new RationChangeCompositionData(
            rations,
            selectedMaterialsByCustomerLookup, productMasterIdsForConcentrateRecipes);
    }

    /// <summary>
    /// An empty list returns true without any server call. Chunks are saved one after another, and
    /// a failed chunk does not stop later chunks, so chunks saved earlier stay saved. Failure
    /// reasons are joined with new lines, but the caller receives only the Success flag.
    /// </summary>
    public static async Task<bool> SaveChanges(List<Ration> changedRations,
        BestmixSharedBusinessServices bestmixSharedBusinessServices, bool recalculateAnalysisValues)
    {
        if (changedRations.Any() == false)
        {
            // No rations to update :-)
            return true;
        }

        var chunkedRations = changedRations.ChunkList(100).ToList();

        var responses = new List<FunctionResponse>();

        foreach (var chunkedRation in chunkedRations)
        {
            // The server receives copies, so the caller's rations keep their constraints and
            // related data.
            var batchRations = CloneWithoutRelatedData(chunkedRation, recalculateAnalysisValues);

            var response = await bestmixSharedBusinessServices.ExecuteFunction(
                ApiFunction.BatchProcessingRationChangeCompositionSave,
                new Ration(),
                new FunctionArgument()
                    .WithJsonObject(batchRations)
                    .WithBool(recalculateAnalysisValues));

            responses.Add(response);
        }

        var saveFailed = responses.Any(r => r.Success == false)
            ? string.Join(Environment.NewLine, responses.Where(r => r.Success == false).Select(r => r.ReasonFailure))
            : null;

        return (saveFailed == null
            ? FunctionResponse.Ok()
            : FunctionResponse.Fail(saveFailed.AsToken(), NorrorelTranslateToken.MsgBox_SaveFailedTitle)).Success;
    }

    /// <summary>
    /// When recalculateAnalysisValues is true, a full Clone is taken and FormulaAnalysis is kept.
    /// Otherwise Formula's CloneWithoutRelatedData is used, and the analysis and its remark are
    /// cleared as well.
    /// </summary>
    private static List<Ration> CloneWithoutRelatedData(List<Ration> rations, bool recalculateAnalysisValues)
    {
        var clonedRations = new List<Ration>();

        foreach (var ration in rations)
        {
            var clonedRation = recalculateAnalysisValues
                ? ration.Clone()
                : ((Formula)ration).CloneWithoutRelatedData<Ration>();

            // These constraint, parameter, swing, sensitivity and report members are cleared in
            // both modes, so they are left out of the save request.
            clonedRation.FormulaInternalMaterialConstraints = null;
            clonedRation.FormulaExternalMaterialConstraints = null;
            clonedRation.FormulaNutrientConstraints = null;
            clonedRation.FormulaBasisNutrientConstraints = null;
            clonedRation.FormulaConcentrateNutrientConstraints = null;
            clonedRation.FormulaGeneralConstraints = null;
            clonedRation.FormulaMainMaterialConstraints = null;
            clonedRation.FormulaParameterValues = null;
            clonedRation.SwingConstraints = null;
            clonedRation.FormulaSensitivityData = null;
            clonedRation.ReportData = null;

            if (recalculateAnalysisValues == false)
            {
                clonedRation.FormulaAnalysis = null;
                clonedRation.FormulaAnalysisRemark = null;
            }

            clonedRations.Add(clonedRation);
        }

        return clonedRations;
    }

    /// <summary>
    /// The order matters here. Batch weights and dimensions are applied and empty internal
    /// materials are filled in first. The product master map is fetched before concentrates are
    /// converted to sub-recipes, and the concentrate sub-formulas receive batch weights in a second
    /// pass after that conversion.
    /// </summary>
    private static async Task InitializeRations(List<Ration> rations,
        BestmixSharedBusinessServices bestmixSharedBusinessServices, FormulaHelper formulaHelper)
    {
        await new BatchWeightHelper(bestmixSharedBusinessServices).VisualizeBatchWeight(rations);
        await new FormulaDimensionHelper(bestmixSharedBusinessServices).ApplyFormulaDimensionFromWds(rations);
        rations.ForEach(r => r.FillFormulaInternalConstraintsWithEmptyMaterial());

        // The map is a ConcurrentDictionary, so the parallel workers below can read it.
        var productMasterToActiveProductMap =
            await FormulaChangeCompostionIncludesHelper.GetProductMasterToActiveProductMap(rations,
                bestmixSharedBusinessServices);

        await formulaHelper.ConvertConcentrate2SubRecipe(rations.Cast<Formula>().ToList());

        if (rations.Any(r => r.FormulateAsConcentrate))
        {
            // The sub-recipes come only from rations formulated as a concentrate, and only their
            // included sub-formulas marked as concentrate are taken.
            var subRecipes = rations.Where(r => r.FormulateAsConcentrate)
                .SelectMany(r => r.IncludedSubFormulas.Where(a => a.IsConcentrate)).ToList();
            await new BatchWeightHelper(bestmixSharedBusinessServices).VisualizeBatchWeight(subRecipes);
        }

        // At 25 rations or more, the same three per-ration steps run in parallel on at most 10
        // workers. Below 25 they run sequentially. Each step touches only its own ration, apart
        // from reads of the shared map.
        if (rations.Count >= 25)
        {
            Parallel.ForEach(rations, new ParallelOptions { MaxDegreeOfParallelism = 10 }, ration =>
            {
                ConvertProductMasterToActiveProduct(ration, productMasterToActiveProductMap);
                SharedFormulaHelper.ConvertAmountRecipe2Amount(ration.MaterialConstraints);
                SharedFormulaHelper.ReplaceConcentrateWithSubRecipe((Formula)ration);
            });
        }
        else
        {
            foreach (var ration in rations)
            {
                ConvertProductMasterToActiveProduct(ration, productMasterToActiveProductMap);
                SharedFormulaHelper.ConvertAmountRecipe2Amount(ration.MaterialConstraints);
                SharedFormulaHelper.ReplaceConcentrateWithSubRecipe((Formula)ration);
            }
        }
    }


    /// <summary>
    /// Product masters are replaced with active products both in the ration's own material
    /// constraints and in its concentrate sub-formula. A ration formulated as a concentrate must
    /// contain a sub-formula marked IsConcentrate, otherwise First throws.
    /// </summary>
    private static void ConvertProductMasterToActiveProduct(Ration ration,
        ConcurrentDictionary<int, int> productMasterToActiveProductMap)
    {
        if (ration.MaterialConstraints.Any(x => x.IsProductMaster))
        {
            FormulaChangeCompostionIncludesHelper.ReplaceProductMasterWithActiveProduct(ration.MaterialConstraints,
                productMasterToActiveProductMap);
        }

        var concentrateSubFormula = ration.FormulateAsConcentrate
            ? ration.IncludedSubFormulas.First(x => x.IsConcentrate)
            : null;

        if (concentrateSubFormula != null)
        {
            if (concentrateSubFormula.MaterialConstraints.Any(x => x.IsProductMaster))
            {
                FormulaChangeCompostionIncludesHelper.ReplaceProductMasterWithActiveProduct(
                    concentrateSubFormula.MaterialConstraints, productMasterToActiveProductMap);
            }
        }
    }

    /// <summary>
    /// One server call covers all concentrate recipe ids, and duplicate ids are passed through
    /// unchanged. Links (7,30), (7,31) and (8,40) become {7: [30, 31], 8: [40]}, and recipes
    /// without any link are absent from the dictionary.
    /// </summary>
    private static async Task<Dictionary<int, List<int>>> GetProductMasterIdsForConcentrateRecipes(
        List<Ration> rations, BestmixSharedBusinessServices services)
    {
        var concentratedRecipeIds = rations.Where(x => x.ConcentrateRecipeId.HasValue)
            .Select(x => x.ConcentrateRecipeId.Value).ToList();

        var functionResponse = await services.ExecuteFunction(ApiFunction.GetRecipeProductMasterLinks,
            new ProductMaster(), new FunctionArgument().WithIntList(concentratedRecipeIds));

        var productMasters =
            functionResponse.Result.Json.FromJson<List<RecipeProductMaster>>();
        return productMasters
            .GroupBy(x => x.RecipeId)
            .ToDictionary(x => x.Key, x => x.Select(a => a.ProductMasterId).ToList());
    }
}
