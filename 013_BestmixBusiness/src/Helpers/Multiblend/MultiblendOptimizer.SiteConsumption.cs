/*
 * Turns a solved multiblend model into per-site material consumption on blob constraint
 * collections. Global consumption data items are first split by kind and mapped dimension. Each
 * item that carries a solver variable is then matched to a constraint by its domain key, or
 * becomes a new one, and that constraint's Consumption is read from the solver solution. Included
 * formulas take fixed amounts from a shared dictionary instead of solver values. Constraint
 * collections are edited in place, so callers see added entries and changed consumptions directly.
 */
using System.Collections.Concurrent;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Optimization.Solvers;

namespace Bestmix.Business.Helpers.Multiblend;

public partial class MultiblendOptimizer
{
    /// <summary>
    /// Matches the three-argument factory shape that CalculateSiteConsumption and
    /// CalculateSiteIncludesConsumption accept. Only the Id of the typed id is passed on, and every
    /// constraint it creates has Use set to true.
    /// </summary>
    private static FormulaProjectExternalMaterialConstraint CreateExternalMaterialConstraint(NorrorelTypedId norrorelTypedId, int siteId, int? mappedDimensionId) => new(norrorelTypedId.Id, siteId, mappedDimensionId) { Use = true };

    private static (List<MultiblendOptimizerGlobalConsumptionMaterialData> globalConsumptionMaterialDatisNeights, List<MultiblendOptimizerGlobalConsumptionMaterialData> globalConsumptionMaterialDatisExtNeights, List<MultiblendOptimizerGlobalConsumptionMaterialData> globalConsumptionMaterialDatisExtFree, List<MultiblendOptimizerGlobalConsumptionMaterialData> globalConsumptionMaterialDatisExtproCost, List<MultiblendOptimizerGlobalConsumptionMaterialData> globalConsumptionMaterialDataisBitNeigh, List<MultiblendOptimizerGlobalConsumptionMaterialData> globalConsumptionMaterialDataisExtBitNeigh, List<MultiblendOptimizerGlobalConsumptionMaterialData> globalConsumptionMaterialDataisExtBitFree, (List<MultiblendOptimizerGlobalConsumptionMaterialData> globalConsumptionMaterialDataisComposition, List<MultiblendOptimizerGlobalConsumptionMaterialData> globalConsumptionMaterialDatisCompositionPrice, List<MultiblendOptimizerGlobalConsumptionMaterialData> globalConsumptionMaterialDatisCompositionPriceDim) materialDatas) GetGlobalConsumptionMaterialDatas(List<MultiblendOptimizerGlobalConsumptionMaterialData> globalConsumptionMaterialDatas, int? mappedDimensionId)
    {
        // Each of the ten lists keeps the items of one data type whose MappedToDimensionId equals
        // mappedDimensionId. Because int? equality is used, a null dimension selects only items
        // with no mapped dimension. An item of any other type lands in no list, and since an item
        // has a single type, it lands in at most one list.
        var globalConsumptionMaterialDatisNeights = globalConsumptionMaterialDatas.Where(x => x.MultiblendOptimizerGlobalConsumptionMaterialDataType == MultiblendOptimizerGlobalConsumptionMaterialDataType.Neighborhood && x.MappedToDimensionId == mappedDimensionId).ToList();
        var globalConsumptionMaterialDatisExtNeights = globalConsumptionMaterialDatas.Where(x => x.MultiblendOptimizerGlobalConsumptionMaterialDataType == MultiblendOptimizerGlobalConsumptionMaterialDataType.ExtraNeighborhood && x.MappedToDimensionId == mappedDimensionId).ToList();
        var globalConsumptionMaterialDatisExtFree = globalConsumptionMaterialDatas.Where(x => x.MultiblendOptimizerGlobalConsumptionMaterialDataType == MultiblendOptimizerGlobalConsumptionMaterialDataType.ExtraFree && x.MappedToDimensionId == mappedDimensionId).ToList();
        var globalConsumptionMaterialDatisExtproCost = globalConsumptionMaterialDatas.Where(x => x.MultiblendOptimizerGlobalConsumptionMaterialDataType == MultiblendOptimizerGlobalConsumptionMaterialDataType.ExternalPropCostes && x.MappedToDimensionId == mappedDimensionId).ToList();
        var globalConsumptionMaterialDataisBitNeigh = globalConsumptionMaterialDatas.Where(x => x.MultiblendOptimizerGlobalConsumptionMaterialDataType == MultiblendOptimizerGlobalConsumptionMaterialDataType.BitNeighborhoods && x.MappedToDimensionId == mappedDimensionId).ToList();
        var globalConsumptionMaterialDataisExtBitNeigh = globalConsumptionMaterialDatas.Where(x => x.MultiblendOptimizerGlobalConsumptionMaterialDataType == MultiblendOptimizerGlobalConsumptionMaterialDataType.ExtAndBitNeighboors && x.MappedToDimensionId == mappedDimensionId).ToList();
        var globalConsumptionMaterialDataisExtBitFree = globalConsumptionMaterialDatas.Where(x => x.MultiblendOptimizerGlobalConsumptionMaterialDataType == MultiblendOptimizerGlobalConsumptionMaterialDataType.ExtAndBitFree && x.MappedToDimensionId == mappedDimensionId).ToList();
        var globalConsumptionMaterialDataisComposition = globalConsumptionMaterialDatas.Where(x => x.MultiblendOptimizerGlobalConsumptionMaterialDataType == MultiblendOptimizerGlobalConsumptionMaterialDataType.Composition && x.MappedToDimensionId == mappedDimensionId).ToList();
        var globalConsumptionMaterialDatisCompositionPrice = globalConsumptionMaterialDatas.Where(x => x.MultiblendOptimizerGlobalConsumptionMaterialDataType == MultiblendOptimizerGlobalConsumptionMaterialDataType.CompositionPrice && x.MappedToDimensionId == mappedDimensionId).ToList();
        var globalConsumptionMaterialDatisCompositionPriceDim = globalConsumptionMaterialDatas.Where(x => x.MultiblendOptimizerGlobalConsumptionMaterialDataType == MultiblendOptimizerGlobalConsumptionMaterialDataType.CompositionPriceDim && x.MappedToDimensionId == mappedDimensionId).ToList();

        // The last three lists are nested in an inner tuple, so callers reach them through
        // materialDatas.
        return (globalConsumptionMaterialDatisNeights, globalConsumptionMaterialDatisExtNeights, globalConsumptionMaterialDatisExtFree, globalConsumptionMaterialDatisExtproCost, globalConsumptionMaterialDataisBitNeigh, globalConsumptionMaterialDataisExtBitNeigh, globalConsumptionMaterialDataisExtBitFree, (globalConsumptionMaterialDataisComposition, globalConsumptionMaterialDatisCompositionPrice, globalConsumptionMaterialDatisCompositionPriceDim));
    }

    /// <summary>
    /// Adapts a factory taking material id, site and dimension into the per-item factory of the
    /// overload below. It reads MaterialTypedId and SiteId from each data item and always passes
    /// this call's mappedDimensionId.
    /// </summary>
    private static void CalculateSiteConsumption<T>(int? mappedDimensionId, bool calculateAmounts, SolverSolution solverSolution, List<MultiblendOptimizerGlobalConsumptionMaterialData> globalMaterialMaterialDatas, BlobValueCollection<T> materialConstraints, Func<NorrorelTypedId, int, int?, T> createConstraint, Func<T, bool> filter = null) where T : BlobValue, IHasMaterialTypedId, IHasSite, IHasConsumption, IHasRestrictionSensitivity, new()
        => CalculateSiteConsumption(
            mappedDimensionId,
            calculateAmounts,
            solverSolution,
            globalMaterialMaterialDatas,
            materialConstraints,
            globalConsumptionMaterialData => createConstraint(globalConsumptionMaterialData.MaterialTypedId, globalConsumptionMaterialData.SiteId, mappedDimensionId),
            filter);

    private static void CalculateSiteConsumption<T>(int? mappedDimensionId, bool calculateAmounts, SolverSolution solverSolution, List<MultiblendOptimizerGlobalConsumptionMaterialData> globalMaterialMaterialDatas, BlobValueCollection<T> materialConstraints, Func<MultiblendOptimizerGlobalConsumptionMaterialData, T> createConstraint, Func<T, bool> filter = null) where T : BlobValue, IHasMaterialTypedId, IHasSite, IHasConsumption, IHasRestrictionSensitivity, new()
    {
        // Ponim a 0 els consums dels constraints del lloc
        (filter == null ? materialConstraints : materialConstraints.Where(filter)).ForEach(x => x.Consumption = 0);

        // The filter limits only the reset above. The lookup below searches the whole collection,
        // so a matched constraint outside the filter keeps its old Consumption unless a solver
        // value is written to it here.
        if (globalMaterialMaterialDatas is not null)
        {
            // Items without a solver variable have no value in the solution and are skipped, which
            // leaves their constraints untouched.
            foreach (var globalConsumptionMaterialData in globalMaterialMaterialDatas.Where(x => x.SolverVariable is not null))
            {
                //T = IHasMaterialTypedId, IHasSite, IHasConsumption
                var constraint = createConstraint(globalConsumptionMaterialData);

                //mirem si ja s'ha creat un constraint pel lloc i m'ho carrego
                var constraintSite = materialConstraints.GetByDomainKey(constraint.DomainKey);
                // Reusing the existing object keeps one constraint per domain key. When two data
                // items share a key, the later value replaces the earlier one: solver values 3
                // then 5 leave Consumption at 5, not 8.
                if (constraintSite is not null)
                {
                    constraint = constraintSite;
                }
                else
                {
                    //ho afegeixo nomes si no s'ha creat pel lloc
                    materialConstraints.Add(constraint);
                }

                // When calculateAmounts is false, or the solution stopped at the relative gap
                // limit, no solver value is written. Reset constraints keep their zero, and newly
                // added ones keep the Consumption they had when created.
                if (calculateAmounts && solverSolution.Status !=SolverStatus.RelativeGapMaximumReached)
                    constraint.Consumption = solverSolution.VariableValue(globalConsumptionMaterialData.SolverVariable!);
            }
        }

    }

    private static void CalculateSiteIncludesConsumption<T>(int? mappedDimensionId, bool calculateAmounts, List<MultiblendFormulaIngredientData> formulaIngredientDatasIncludes, ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double> fixedAmountsMaterials, BlobValueCollection<T> materialConstraints, SolverSolution solverSolution, Func<NorrorelTypedId, int, int?, T> createConstraint) where T : BlobValue, IHasMaterialTypedId, IHasSite, IHasConsumption, IHasRestrictionSensitivity, new()
    {
        // Nothing happens when calculateAmounts is false. Unlike CalculateSiteConsumption, there
        // is no reset here, so consumptions set by earlier calls survive.
        if (calculateAmounts)
        {
            // Only non-main-level ingredients count. Grouping by first-level formula and main
            // formula site yields one constraint per pair: three ingredients from the same
            // included formula at site 4 give a single constraint for that formula and site. Only
            // the group key is used afterwards, not the ingredients in the group.
            formulaIngredientDatasIncludes.Where(x => !x.MainLevelIngredient)
                .GroupBy(x => new MultiblendOptimizerGlobalUsedMaterial(x.FirstLevelFormulaTypedId, x.MainFormulaSiteId))
                .ForEach(x =>
                {
                    var formulesMatSite = createConstraint(x.Key.MaterialTypedId, x.Key.SiteId, mappedDimensionId);
                    // A constraint found by domain key is edited in place. A new one is added
                    // first, so that it lives in the collection before its Consumption is set.
                    if (materialConstraints.TryGetByDomainKey(formulesMatSite.DomainKey, out var formulaToEdit))
                    {
                        formulesMatSite = formulaToEdit;
                    }
                    else
                    {
                        materialConstraints.Add(formulesMatSite);
                    }

                    //mirem si ja s'ha creat un constraint pel lloc i m'ho carrego
                    var constraintSite = materialConstraints.GetByDomainKey(formulesMatSite.DomainKey);
                    if (constraintSite is null)
                    {
                        materialConstraints.Add(formulesMatSite);
                    }

                    // The ConcurrentDictionary indexer throws KeyNotFoundException when a grouped
                    // pair has no fixed amount, so every formula and site key produced by the
                    // grouping must already be in fixedAmountsMaterials.
                    var refCarrega = fixedAmountsMaterials[x.Key];

                    // Consumption is the fixed amount; the model has no per-formula switch
                    // variable, so the fixed amount is used as is.
                    formulesMatSite.Consumption = refCarrega;
                });
        }
    }
}
