/*
 * Builds solver constraints that tie the per-site variables of a material, for consumption or for
 * a contract, to one total variable per material. Both entry points do nothing on null input and
 * otherwise call one shared generic builder. The contract path first caps contracts seen at more
 * than one site at the contract quantity. The builder pairs the filtered constraint rows with
 * recorded consumption data of the same kind and creates one named total constraint per material.
 * It then appends each new total variable to the shared consumption list, so later calls given
 * that list can pair with it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Optimization.Solvers;
using Bestmix.Business.Solver;


namespace Bestmix.Business.Helpers.Multiblend
{
    public partial class MultiblendOptimizer
    {
        /// <summary>
        /// Handles contracts. Names are built as "Contract{id}", and the site suffix uses the
        /// contract's ingredient id rather than the contract id.
        /// </summary>
        private void CreateGlobalContractConstraints(SolverModel model, SolverSubModel subModel, int? mappedDimensionId, int siteId, IEnumerable<FormulaProjectContractMaterialConstraint> contractMaterialConstraints, List<MultiblendOptimizerGlobalConsumptionMaterialData> globalConsumptionMaterialDatas, bool subOptimal, Business.Solver.Optimizer optimizer, double maxCost, List<SolverVariable> relaxVariables, Dictionary<SolverVariable, SolverConstraint> globalConstraintsAsConstraint)
        {
            if (contractMaterialConstraints != null)
            {
                // Collects material ids of contracts recorded for two or more distinct rows at
                // non-global sites in this dimension. A contract recorded only for one site is
                // left out here.
                var contractsWithMultipleSites = globalConsumptionMaterialDatas
                    .Where(x => x.SiteId != _globalSiteId && x.MappedToDimensionId == mappedDimensionId && x.MultiblendOptimizerGlobalConsumptionMaterialDataType == MultiblendOptimizerGlobalConsumptionMaterialDataType.Contract)
                    .GroupBy(x => x.MaterialTypedId)
                    .Where(x => x.Count() > 1)
                    .Select(x => x.Key)
                    .ToHashSet();
                
                // The cap is written onto the constraint objects themselves, so it is also in
                // force for the shared builder call below.
                foreach (var contractConstraint in contractMaterialConstraints.Where(x => contractsWithMultipleSites.Contains(x.MaterialTypedId)))
                {
                    var contractPosition = _sharedState.GlobalFormulaRelatedData.MultiblendContractsById[contractConstraint.MaterialTypedId.Id];
                    
                    // For example, a contract with Quantity 500 used at sites 3 and 5 gets
                    // UpperLimit 500 on each of its constraint rows.
                    contractConstraint.UpperLimit = contractPosition.Quantity;
                }
                
                CreateGlobalConstraints(model, subModel, mappedDimensionId, siteId, notAvailableMaterials: null, false, globalConsumptionMaterialDatas, contractMaterialConstraints, MultiblendOptimizerGlobalConsumptionMaterialDataType.Contract, norrorelTyped => $"Contract{norrorelTyped.Id}", subOptimal, optimizer, maxCost, relaxVariables, globalConstraintsAsConstraint, contractId => _sharedState.GlobalFormulaRelatedData.MultiblendContractsById[contractId].IngredientId);
            }
        }

        /// <summary>
        /// Handles consumption. Every material shares the name "Consumption", and the site suffix
        /// uses the material id itself.
        /// </summary>
        private void CreateGlobalConsumptionConstraints<T>(SolverModel model, SolverSubModel subModel, int? mappedDimensionId, int siteId, Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial, NotAvailableMaterial> notAvailableMaterials, IEnumerable<T> materialConstraints, List<MultiblendOptimizerGlobalConsumptionMaterialData> globalConsumptionMaterialDatas, bool subOptimal, Business.Solver.Optimizer optimizer, double maxCost, List<SolverVariable> relaxVariables, Dictionary<SolverVariable, SolverConstraint> globalConstraintsAsConstraint) where T : IHasMaterialTypedId, IHasSite, IHasDimension, IHasUseMinMaxLowerUpperLimit
        {
            if (materialConstraints != null)
            {
                CreateGlobalConstraints(model, subModel, mappedDimensionId, siteId, notAvailableMaterials, false, globalConsumptionMaterialDatas, materialConstraints, MultiblendOptimizerGlobalConsumptionMaterialDataType.Consumption, _ => "Consumption", subOptimal, optimizer, maxCost, relaxVariables, globalConstraintsAsConstraint);
            }
        }

        private void CreateGlobalConstraints<T>(SolverModel model, SolverSubModel subModel, int? mappedDimensionId, int siteId, Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial, NotAvailableMaterial> notAvailableMaterials, bool marketOnly, List<MultiblendOptimizerGlobalConsumptionMaterialData> globalConsumptionMaterialDatas, IEnumerable<T> materialConstraints, MultiblendOptimizerGlobalConsumptionMaterialDataType multiblendOptimizerGlobalConsumptionMaterialDataType, Func<NorrorelTypedId, string> getName, bool subOptimal, Business.Solver.Optimizer optimizer, double maxCost, List<SolverVariable> relaxVariables, Dictionary<SolverVariable, SolverConstraint> globalConstraintsAsConstraint, Func<int, int> getIngredientId = null) where T : IHasMaterialTypedId, IHasSite, IHasDimension, IHasUseMinMaxLowerUpperLimit
        {
            var dimensionPrefix = DimensionPrefix(mappedDimensionId);
            // Rows on the excess dummy site are removed before any further filtering, so they
            // never get a total constraint.
            var materialFiltered = GetMaterialConstraints(mappedDimensionId, materialConstraints.Where(x => x.SiteId != MultiblendOptimizerGlobalConsumptionMaterialData.ExcessDummySiteId), notAvailableMaterials, marketOnly);
            
            if (materialFiltered.Any())
            {
                // GroupJoin followed by SelectMany acts as an inner join. A constraint row with no
                // consumption data of the requested kind drops out entirely, and a row with
                // several matches yields one pair per match.
                var groupedById = materialFiltered
                    .GroupJoin(
                        globalConsumptionMaterialDatas.Where(x => x.MultiblendOptimizerGlobalConsumptionMaterialDataType == multiblendOptimizerGlobalConsumptionMaterialDataType), x => x.MaterialTypedId, y => y.MaterialTypedId,
                        (x, material) => new
                        {
                            x, material
                        })
                    .SelectMany(x => x.material, (x, y) => (x.x, y))
                    .GroupBy(x => x.y.MaterialTypedId);
                
                // GroupBy reads the whole joined sequence before yielding its first group, so the
                // Add at the end of this loop does not change what is being enumerated.
                foreach (var group in groupedById)
                {
                    // For example, siteId 7 with contract 12 whose ingredient is 40 yields
                    // "_Site_7_x_40". At the global site, consumption of material 9 yields
                    // "_Global_x_9".
                    var siteName = "_" + (siteId == _globalSiteId ? "Global" : "Site_" +siteId) + "_x_" + (getIngredientId == null ? group.Key.Id : getIngredientId(group.Key.Id));
                    var name = getName(group.Key);
                    var constraintName = dimensionPrefix + name + siteName;
                    var variableName = dimensionPrefix + name + siteName;
                    // Bounds and upper limit come from the first row in the group only. Other rows
                    // of the same material at different sites are assumed to carry the same
                    // limits.
                    var firstMaterial = group.First().x;

                    var minimum = _hasMinMaxLowerUpperLimit.ActualMinimum(firstMaterial);
                    var maximum = _hasMinMaxLowerUpperLimit.ActualMaximum(firstMaterial);
                    var upperLimit = firstMaterial.UpperLimit;
                    
                    var createConstraintTotalVariables = new List<CreateConstraintTotalVariable> { new(variableName, minimum, maximum, 0) };
                    // Site rows whose FirstSolverVariable is null are skipped, so they add no term
                    // to the sum; a group with only such rows still gets a total variable. Each
                    // variable counts once, however many constraint rows of the material matched it.
                    var createConstraintVariables = group.Select(x => x.Item2.SolverVariable).Where(x => x != null).Distinct().Select(x => new CreateConstraintVariable(x!));
                    // Only the first variable returned by CreateConstraint is kept. It is the
                    // total variable described above, bounded by the minimum and maximum.
                    var variable = CreateConstraint(model, subModel, constraintName, createConstraintTotalVariables, createConstraintVariables, 0, subOptimal, optimizer, maxCost, relaxVariables, globalConstraintsAsConstraint, upperLimit).First();
                    
                    // The new entry records the first row's SiteId, not the siteId argument,
                    // together with the total variable, under the same data type used for the
                    // join.
                    globalConsumptionMaterialDatas.Add(new MultiblendOptimizerGlobalConsumptionMaterialData(firstMaterial.MaterialTypedId, mappedDimensionId, firstMaterial.SiteId, multiblendOptimizerGlobalConsumptionMaterialDataType, variable));
                }
            }
        }
    }
}
