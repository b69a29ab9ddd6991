/*
 * Builds parts of the multiblend solver model and the availability tables that the optimizer
 * fills. CreateTotalTransfer adds one total variable for each mapped dimension, material and site.
 * That variable equals the sum of the group's transfer variables, is priced into the objective,
 * and is registered as a new consumption entry on the target dimension. InitMaterialAvailabilities
 * hands out shared cached dictionaries for a usage, emptied in place. The two Determine methods
 * fill such tables by calling a wider DetermineMaterialAvailabilities overload once per table; the
 * included variant then adds entries derived from formulas.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Optimization.Solvers;

namespace Bestmix.Business.Helpers.Multiblend;

public partial class MultiblendOptimizer
{
    /// <summary>
    /// Adds total-transfer variables and constraints to the model; the T values are only tested for
    /// presence, and when they are null or empty neither the matrix nor the objective is touched.
    /// </summary>
    private void CreateTotalTransfer<T>(SolverModel model, List<ModelDimensionData> modelDimensionDatas, IEnumerable<T> materialTransferConstraints, MultiblendOptimizerGlobalConsumptionMaterialDataType multiblendOptimizerGlobalConsumptionMaterialDataTypeTransfer, MultiblendOptimizerGlobalConsumptionMaterialDataType multiblendOptimizerGlobalConsumptionMaterialDataType, string dataType) where T : BlobValue, new()
    {
        if (materialTransferConstraints.IsNotNullOrEmpty())
        {
            // The objective is accumulated in a local and written back at the end, even when no
            // transfer entries were found, in which case it is reassigned unchanged.
            var formulaObjectiveTerm = model.Objective;

            // Collects entries of the transfer type from every dimension and groups them by the
            // dimension they are mapped from; ToList materialises the groups, so adding entries to
            // these same lists further down does not disturb the enumeration.
            var modelDimensionDataGlobalConsumptionMaterialDatasTransferGroupByMappedDimensionId =
                modelDimensionDatas.SelectMany(x => x.GlobalConsumptionMaterialDatas.Where(a => a.MultiblendOptimizerGlobalConsumptionMaterialDataType == multiblendOptimizerGlobalConsumptionMaterialDataTypeTransfer))
                    .GroupBy(x => x.MappedFromDimensionId)
                    .ToList();

            if (modelDimensionDataGlobalConsumptionMaterialDatasTransferGroupByMappedDimensionId.Any())
            {
                // A single submodel gathers every variable and constraint created below and is
                // committed once after all groups are processed.
                SolverSubModel subModel = new SolverSubModel(model, 1);

                foreach (var modelDimensionDataGlobalConsumptionMaterialDatasTransferGroupByDimensionId in modelDimensionDataGlobalConsumptionMaterialDatasTransferGroupByMappedDimensionId)
                {
                    var mappedDimensionId = modelDimensionDataGlobalConsumptionMaterialDatasTransferGroupByDimensionId.Key;
                    // First throws if no dimension data has this MappedDimensionId; the new
                    // consumption entries are attached to that target dimension, not to the
                    // dimensions the entries came from.
                    var dataTransfer = modelDimensionDatas.First(x => x.MappedDimensionId == mappedDimensionId);

                    // The cast throws unless every transfer entry is a
                    // MultiblendOptimizerGlobalUsedMaterial; several entries sharing material and
                    // site collapse into one total variable.
                    foreach (var group in modelDimensionDataGlobalConsumptionMaterialDatasTransferGroupByDimensionId.GroupBy(x => (((MultiblendOptimizerGlobalUsedMaterial)x).MaterialTypedId, ((MultiblendOptimizerGlobalUsedMaterial)x).SiteId)))
                    {
                        var (materialTypedId, siteId) = group.Key;

                        // A SiteTransfer can be set to prioritized son we have to include them as a variable with the same demand to push them to their maximum value
                        var employTransferVariableName = $"Dim_{mappedDimensionId}_{dataType}_Site_{siteId}_x_{materialTypedId.Id}";
                        SolverVariable employTransferVariable = new SolverVariable(employTransferVariableName);
                        subModel.SolverMatrix.AddVariable(employTransferVariable);
                        double? totalEmployTransferMaterialPrice = null;

                        // The term starts at minus the total and adds each group variable, and the
                        // constraint below bounds it to exactly zero, so the total equals the sum;
                        // for example, group values 3 and 5 force the total to 8.
                        var employTransferTerm = -employTransferVariable;
                        foreach (var modelDimensionDataGlobalConsumptionMaterialDataTransfer in group)
                        {
                            employTransferTerm += modelDimensionDataGlobalConsumptionMaterialDataTransfer.SolverVariable;
                            // The price is overwritten on each pass, so the BasePrice of the last
                            // entry in the group is used, including when that value is null.
                            totalEmployTransferMaterialPrice = modelDimensionDataGlobalConsumptionMaterialDataTransfer.BasePrice;
                        }

                        subModel.SolverMatrix.AddConstraint(employTransferVariable.Name, 0 <= employTransferTerm <= 0);

                        // A null or zero price adds no objective term; a price of 2.5 adds 2.5
                        // times the total variable.
                        if (totalEmployTransferMaterialPrice.HasValue && totalEmployTransferMaterialPrice != 0)
                        {
                            formulaObjectiveTerm += totalEmployTransferMaterialPrice * employTransferVariable;
                        }

                        // The entry is stored with the non-transfer data type passed in and the
                        // total variable, making the total visible to later processing of
                        // consumption data on the target dimension.
                        dataTransfer.GlobalConsumptionMaterialDatas.Add(new MultiblendOptimizerGlobalConsumptionMaterialData(materialTypedId, null,
                            mappedDimensionId, siteId,
                            multiblendOptimizerGlobalConsumptionMaterialDataType, employTransferVariable,
                            totalEmployTransferMaterialPrice));
                    }
                }

                model.CommitSubModel(subModel);
            }

            model.Objective = formulaObjectiveTerm;
        }
    }

    /// <summary>
    /// Returns the with-overrules table for all dimensions, its global-dimension entry, the
    /// without-overrules table and its global entry; all four stay null for usages not matched
    /// below.
    /// </summary>
    private
        (Dictionary<int, Dictionary<int, Dictionary<NorrorelTypedId, BestmixMaterialAvailability>>>,
        Dictionary<int, Dictionary<NorrorelTypedId, BestmixMaterialAvailability>>,
        Dictionary<int, Dictionary<int, Dictionary<NorrorelTypedId, BestmixMaterialAvailability>>>,
        Dictionary<int, Dictionary<NorrorelTypedId, BestmixMaterialAvailability>>) InitMaterialAvailabilities(
            MultiblendAvailabilities multiblendAvailabilities)
    {
        Dictionary<int, Dictionary<int, Dictionary<NorrorelTypedId, BestmixMaterialAvailability>>> availabilityByMaterialTypedIdBySiteIdByDimensionId = null;
        Dictionary<int, Dictionary<NorrorelTypedId, BestmixMaterialAvailability>> availabilityByMaterialTypedIdBySiteIdByDimensionIdGlobalDimension = null;
        Dictionary<int, Dictionary<int, Dictionary<NorrorelTypedId, BestmixMaterialAvailability>>> availabilityWithoutOverrulesByMaterialTypedIdBySiteIdByDimensionId = null;
        Dictionary<int, Dictionary<NorrorelTypedId, BestmixMaterialAvailability>> availabilityWithoutOverrulesByMaterialTypedIdBySiteIdByDimensionIdGlobalDimension = null;

        // For ConsumptionIncludes only the with-overrules table is prepared; the other three
        // values are returned as null.
        if (multiblendAvailabilities == MultiblendAvailabilities.ConsumptionIncludes)
        {
            availabilityByMaterialTypedIdBySiteIdByDimensionId =
                _sharedState.GlobalFormulaRelatedData.MultiblendMaterialsCache.AvailabilityByMaterialTypedIdBySiteIdByDimensionIdByUsage
                    .GetOrAddValueForKey((multiblendAvailabilities, true), () =>
                        new Dictionary<int, Dictionary<int, Dictionary<NorrorelTypedId, BestmixMaterialAvailability>>>());

            // Clear empties the cached instance in place rather than replacing it, so any
            // reference obtained from an earlier call now sees an empty dictionary.
            availabilityByMaterialTypedIdBySiteIdByDimensionId.Clear();
        }
        else if (multiblendAvailabilities == MultiblendAvailabilities.Consumption ||
                 (multiblendAvailabilities == MultiblendAvailabilities.Market && ApplyConsumption()))
        {
            availabilityByMaterialTypedIdBySiteIdByDimensionId =
                _sharedState.GlobalFormulaRelatedData.MultiblendMaterialsCache.AvailabilityByMaterialTypedIdBySiteIdByDimensionIdByUsage
                    .GetOrAddValueForKey((multiblendAvailabilities, true), () =>
                        new Dictionary<int, Dictionary<int, Dictionary<NorrorelTypedId, BestmixMaterialAvailability>>>());

            availabilityByMaterialTypedIdBySiteIdByDimensionId.Clear();

            // Key -1 holds the global dimension and exists only for multi-dimension recipes; it is
            // created after Clear, so it starts empty and is also reachable through the outer
            // dictionary.
            availabilityByMaterialTypedIdBySiteIdByDimensionIdGlobalDimension =
                _recipeMultiblend.IsMultiDimension
                    ? availabilityByMaterialTypedIdBySiteIdByDimensionId.GetOrAddValueForKey(-1, () =>
                        new Dictionary<int, Dictionary<NorrorelTypedId, BestmixMaterialAvailability>>())
                    : null;

            // Same as above but only apply constraint availabilities
            availabilityWithoutOverrulesByMaterialTypedIdBySiteIdByDimensionId =
                _sharedState.GlobalFormulaRelatedData.MultiblendMaterialsCache.AvailabilityByMaterialTypedIdBySiteIdByDimensionIdByUsage
                    .GetOrAddValueForKey((multiblendAvailabilities, false), () =>
                        new Dictionary<int, Dictionary<int, Dictionary<NorrorelTypedId, BestmixMaterialAvailability>>>());

            availabilityWithoutOverrulesByMaterialTypedIdBySiteIdByDimensionId.Clear();

            availabilityWithoutOverrulesByMaterialTypedIdBySiteIdByDimensionIdGlobalDimension =
                _recipeMultiblend.IsMultiDimension
                    ? availabilityWithoutOverrulesByMaterialTypedIdBySiteIdByDimensionId.GetOrAddValueForKey(-1, () =>
                        new Dictionary<int, Dictionary<NorrorelTypedId, BestmixMaterialAvailability>>())
                    : null;
        }

        return (availabilityByMaterialTypedIdBySiteIdByDimensionId, availabilityByMaterialTypedIdBySiteIdByDimensionIdGlobalDimension, availabilityWithoutOverrulesByMaterialTypedIdBySiteIdByDimensionId, availabilityWithoutOverrulesByMaterialTypedIdBySiteIdByDimensionIdGlobalDimension);
    }

    /// <summary>
    /// Fills the main-level tables with stock and contract stock data: consumption with overrules,
    /// market with overrules, then the same two without overrules.
    /// </summary>
    private void DetermineMaterialAvailabilities(int dimensionId,
        int? mappedDimensionId,
        Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial, NotAvailableMaterial> notAvailableMaterials,
        Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial, StockData> stockDataByMaterialTypedIdAndSiteIdAndDimensionId,
        Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial, StockData> contractStockDataByMaterialTypedIdAndSiteIdAndDimensionId,
        AvailabilityData availabilityMainLevelData)
    {
        DetermineMaterialAvailabilities(dimensionId, mappedDimensionId, notAvailableMaterials, stockDataByMaterialTypedIdAndSiteIdAndDimensionId, contractStockDataByMaterialTypedIdAndSiteIdAndDimensionId, availabilityMainLevelData.AvailabilityConsumptionByMaterialTypedIdBySiteIdByDimensionId, availabilityMainLevelData.AvailabilityConsumptionGlobalDimensionByMaterialTypedIdBySiteId, _recipeMultiblend.MaterialConstraints, true, false, withOverrules: true); // Availabilities are set by module as the usual processing
        // Market tables are filled only when InitMaterialAvailabilities prepared the market table;
        // the without-overrules market fill below checks that same with-overrules table.
        if (availabilityMainLevelData.AvailabilityMarketByMaterialTypedIdBySiteIdByDimensionId != null)
        {
            DetermineMaterialAvailabilities(dimensionId, mappedDimensionId, notAvailableMaterials, stockDataByMaterialTypedIdAndSiteIdAndDimensionId, contractStockDataByMaterialTypedIdAndSiteIdAndDimensionId, availabilityMainLevelData.AvailabilityMarketByMaterialTypedIdBySiteIdByDimensionId, availabilityMainLevelData.AvailabilityMarketGlobalDimensionByMaterialTypedIdBySiteId, _recipeMultiblend.MaterialMarketConstraints, true, true, withOverrules: true); // Availabilities are set by module as the usual processing
        }

        // Uses the same constraints as the first call but with withOverrules false, writing into
        // the separate without-overrules table.
        DetermineMaterialAvailabilities(dimensionId, mappedDimensionId, notAvailableMaterials, stockDataByMaterialTypedIdAndSiteIdAndDimensionId, contractStockDataByMaterialTypedIdAndSiteIdAndDimensionId, availabilityMainLevelData.AvailabilityWithoutOverrulesConsumptionByMaterialTypedIdBySiteIdByDimensionId, availabilityMainLevelData.AvailabilityWithoutOverrulesConsumptionGlobalDimensionByMaterialTypedIdBySiteId, _recipeMultiblend.MaterialConstraints, true, false, withOverrules: false); // Availabilities are logged for the usage
        if (availabilityMainLevelData.AvailabilityMarketByMaterialTypedIdBySiteIdByDimensionId != null)
        {
            DetermineMaterialAvailabilities(dimensionId, mappedDimensionId, notAvailableMaterials, stockDataByMaterialTypedIdAndSiteIdAndDimensionId, contractStockDataByMaterialTypedIdAndSiteIdAndDimensionId, availabilityMainLevelData.AvailabilityWithoutOverrulesMarketByMaterialTypedIdBySiteIdByDimensionId, availabilityMainLevelData.AvailabilityWithoutOverrulesMarketGlobalDimensionByMaterialTypedIdBySiteId, _recipeMultiblend.MaterialMarketConstraints, true, true, withOverrules: false); // Availabilities are logged for the usage
        }
    }

    /// <summary>
    /// Fills only the include-level consumption table, with no stock data and no global-dimension
    /// table, using the consolidated constraints, and then adds availabilities derived from the
    /// given formulas.
    /// </summary>
    private void DetermineIncludedMaterialAvailabilities(int dimensionId, int? mappedDimensionId,
        Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial, NotAvailableMaterial> notAvailableMaterials,
        AvailabilityData availabilityIncludeLevelData,
        ConcurrentDictionary<NorrorelTypedId, FormulaData> formulas)
    {
        DetermineMaterialAvailabilities(dimensionId, mappedDimensionId, notAvailableMaterials, null, null, availabilityIncludeLevelData.AvailabilityConsumptionByMaterialTypedIdBySiteIdByDimensionId, null, _recipeMultiblend.ConsolidatedMaterialConstraints,
            false, true, withOverrules: true); // Availabilities are set by module as the usual processing

        // Determine material availabilities for FormulaProjects
        if (formulas.Values.Any())
        {
            // The dimension's site map is created empty when absent, so the per-site lookups below
            // always have a parent dictionary.
            var availabilityByMaterialTypedIdBySiteId = availabilityIncludeLevelData.AvailabilityConsumptionByMaterialTypedIdBySiteIdByDimensionId.GetOrAddValueForKey(dimensionId,
                () => [])!;

            FormulaDataProductionPropertiesHelper formulaDataProductionPropertiesHelper = new FormulaDataProductionPropertiesHelper(_sharedState.GlobalFormulaRelatedData);

            // Only non-product formulas receive an entry for their own typed id, grouped under the
            // formula's site.
            formulas.Values.Where(f => f.GetTypedId().IsProduct() == false).GroupBy(x => x.SiteId).ForEach(x =>
            {
                var siteId = x.Key;
                var availabilityByMaterialTypedId = availabilityByMaterialTypedIdBySiteId.GetOrAddValueForKey(siteId, () => []);

                foreach (var materialData in x)
                {
                    var id = materialData.GetTypedId();
                    var isAvailable = formulaDataProductionPropertiesHelper.IsAvailable(id.DomainTypeName, id.Id, siteId);

                    // TryAdd keeps any entry already present for the id at that site, so a value
                    // written earlier wins over the helper's answer, and the first of several
                    // formulas with the same id decides.
                    availabilityByMaterialTypedId.TryAdd(id, isAvailable ? BestmixMaterialAvailability.Available : BestmixMaterialAvailability.NotAvailable);
                }
            });

            // Check product material constraints of the formulas
            foreach (var formulaData in formulas.Values)
            {
                var siteId = formulaData.SiteId;
                var availabilityByMaterialTypedId = availabilityByMaterialTypedIdBySiteId.GetOrAddValueForKey(siteId, () => []);

                // Every formula, product or not, then contributes its product-typed material
                // constraints; because this loop runs second, ids already recorded by the loop
                // above keep their earlier value.
                foreach (var materialConstraint in formulaData.MaterialConstraints.Where(c => c.MaterialTypedId.IsProduct()))
                {
                    var id = materialConstraint.MaterialTypedId;
                    var isAvailable = formulaDataProductionPropertiesHelper.IsAvailable(id.DomainTypeName, id.Id, siteId);

                    availabilityByMaterialTypedId.TryAdd(id, isAvailable ? BestmixMaterialAvailability.Available : BestmixMaterialAvailability.NotAvailable);
                }
            }
        }
    }
}
