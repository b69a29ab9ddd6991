/*
 * Builds the solver variables and constraints that model how much of one material a multiblend
 * optimisation consumes, for one site or globally. The short overload derives a lower bound from
 * the ingredients' minimums and forwards to the full overload. That overload creates a consumption
 * variable from the forecast-weighted ingredient variables. When stock and transfer are possible,
 * it also collects market, stock, contract-stock, transfer and contract supply variables into one
 * list and links them to that consumption variable in a second constraint. Every created variable
 * is recorded in globalConsumptionMaterialDatas, and the stored list positions must match the
 * order of the variables CreateConstraint returns.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Solver;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Optimization.Solvers;
using Bestmix.Domain.Dtos.Multiblend;
using System.Collections.Concurrent;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Business.Helpers.Multiblend
{
    public partial class MultiblendOptimizer
    {
        /// <summary>
        /// Entry point for the stock-and-transfer case: consumption uses each ingredient's
        /// ForecastWithEvaporation as its factor. Stock and contract-stock bounds are fixed at 0,
        /// contract consumption is fixed at zero, and the market and consumption minimums share one
        /// derived value.
        /// </summary>
        private static void CreateConsumptionConstraints(SolverModel model,
            SolverSubModel subModel,
            int? mappedDimensionId,
            string prefix,
            List<MultiblendOptimizerGlobalConsumptionMaterialData> globalConsumptionMaterialDatas,
            IEnumerable<MultiblendFormulaIngredientData> ingredientDataByMaterialTypedId,
            NorrorelTypedId materialTypedId,
            int siteId,
            Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial, NotAvailableMaterial> notAvailableMaterials,
            double fixedAmount, double priceFactor, double stockPrice = 0, double contractStockPrice = 0,
            List<Contract> contracts = null,
            FormulaProjectContractMaterialConstraintCollection contractMaterialConstraints = null,
            FormulaProjectMaterialMarketTransferConstraintCollection materialMarketTransferConstraints = null,
            FormulaProjectMaterialStockTransferConstraintCollection materialStockTransferConstraints = null)
        {
            // Forecast-weighted sum of the ingredient minimums, with a missing minimum counted as
            // 0. For example, minimums -5 and 0 with forecasts 2 and 3 give -10.
            var amount =
                ingredientDataByMaterialTypedId.Sum(x => (x.SolverVariable.Minimum ?? 0) * x.ForecastWithEvaporation);
            // A positive sum means no negative lower bound is needed, so the bound becomes 0.
            if (amount > 0)
            {
                amount = 0;
            }
            else
            {
                // A zero or negative sum is doubled, so -10 becomes -20 and 0 stays 0. The result
                // is passed on as both marketMinimum and consumptionMinimum.
                amount = amount * 2;
            }

            // All of marketMaximum, consumptionMaximum, optimizer, relaxVariables and
            // globalConstraintsAsConstraint are passed as null. The flags set
            // stockAndTransferPossible and fixContractOnZero to true and subOptimal to false.
            CreateConsumptionConstraints(model, subModel, mappedDimensionId, globalConsumptionMaterialDatas,
                ingredientDataByMaterialTypedId, x => x.ForecastWithEvaporation, materialTypedId, siteId, notAvailableMaterials,
                true, prefix, MultiblendOptimizerGlobalConsumptionMaterialDataType.Consumption, fixedAmount, priceFactor,
                amount,
                null, stockPrice, 0, 0, contractStockPrice, 0, 0, contracts, contractMaterialConstraints, true, amount,
                null, materialMarketTransferConstraints, materialStockTransferConstraints, false, null, 0, null, null);
        }

        /// <summary>
        /// Full overload. When stockAndTransferPossible is false, only the single consumption
        /// variable is created and recorded. Otherwise a second stage adds the supply-side
        /// variables and their linking constraints.
        /// </summary>
        private static void CreateConsumptionConstraints(SolverModel model,
            SolverSubModel subModel,
            int? mappedDimensionId,
            List<MultiblendOptimizerGlobalConsumptionMaterialData> globalConsumptionMaterialDatas,
            IEnumerable<MultiblendFormulaIngredientData> ingredientDataByMaterialTypedId,
            Func<MultiblendFormulaIngredientData, double> getForecast,
            NorrorelTypedId materialTypedId,
            int siteId,
            Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial, NotAvailableMaterial> notAvailableMaterials,
            bool stockAndTransferPossible,
            string prefix,
            MultiblendOptimizerGlobalConsumptionMaterialDataType multiblendOptimizerGlobalConsumptionMaterialDataType,
            double fixedAmount, double priceFactor,
            double? marketMinimum,
            double? marketMaximum, double stockPrice, double? stockMinimum, double? stockMaximum, double contractStockPrice, double? contractStockMinimum, double? contractStockMaximum,
            List<Contract> contracts,
            FormulaProjectContractMaterialConstraintCollection contractMaterialConstraints,
            bool fixContractOnZero,
            double? consumptionMinimum, double? consumptionMaximum,
            FormulaProjectMaterialMarketTransferConstraintCollection materialMarketTransferConstraints,
            FormulaProjectMaterialStockTransferConstraintCollection materialStockTransferConstraints,
            bool subOptimal, Optimizer optimizer, double maxCost, List<SolverVariable> relaxVariables,
            Dictionary<SolverVariable, SolverConstraint> globalConstraintsAsConstraint
        )
        {
            // Select is deferred, so getForecast runs again each time this sequence is enumerated,
            // here and in the contract grouping further down.
            var createConstraintVariables = ingredientDataByMaterialTypedId.Select(x =>
                new CreateConstraintVariable(x.SolverVariable, x.Contract, getForecast.Invoke(x)));

            // Builds the name fragment shared by all variables. For example, site 3 with a product
            // gives "Site_3_p", and siteId -1 with a recipe gives "Global_r".
            var siteDimension = (siteId == -1 ? "Global_" : $"Site_{siteId}_") + (materialTypedId.IsRecipe() ? "r" : (materialTypedId.IsProduct() ? "p" : "x"));

            // Null only when fixedAmount is 0 and UseMaterial rejects the material for this
            // dimension and site. A null name suppresses the market variable (or the plain
            // consumption total) further on.
            var origginalConsumptionVariableName = fixedAmount == 0 && !UseMaterial(materialTypedId,
                mappedDimensionId, siteId, notAvailableMaterials, true) ? null :
                prefix + (stockAndTransferPossible ? "Market" : "Consumption") + $"_{siteDimension}_" +
                materialTypedId.Id;
            string consumptionVariableName;

            SolverVariable solverVariableConsumption = null;
            List<CreateConstraintTotalVariable> createConstraintVariablesTotal = new List<CreateConstraintTotalVariable>();
            // With stock and transfer, the ingredient constraint is named Consumption1 and always
            // gets a Consumption total carrying the consumption bounds. The Market variable is
            // created later as one of the supply sources.
            if (stockAndTransferPossible)
            {
                consumptionVariableName = $"{prefix}Consumption1_{siteDimension}_" +
                                                             materialTypedId.Id;


                var variableName = $"{prefix}Consumption_{siteDimension}_" +
                                   materialTypedId.Id;
                createConstraintVariablesTotal.Add(new CreateConstraintTotalVariable(variableName, consumptionMinimum,
                    consumptionMaximum));
            }
            else
            {
                // Without stock and transfer, the original name equals this Consumption name. Its
                // total is added only when the material is usable or has a fixed amount.
                consumptionVariableName = $"{prefix}Consumption_{siteDimension}_" +
                                                materialTypedId.Id;

                if (origginalConsumptionVariableName != null)
                {
                    createConstraintVariablesTotal.Add(new CreateConstraintTotalVariable(origginalConsumptionVariableName, consumptionMinimum, consumptionMaximum));
                }
            }

                // Only the first variable returned is kept. It stands for the material's
                // consumption and is reused below as the single term of the Consumption2
                // constraint.
                solverVariableConsumption = CreateConstraint(model, subModel, consumptionVariableName, createConstraintVariablesTotal,
                    createConstraintVariables, fixedAmount, subOptimal, optimizer, maxCost, relaxVariables,
                    globalConstraintsAsConstraint).First();


            // The consumption variable is recorded in every case, before any supply-side
            // variables.
            globalConsumptionMaterialDatas.Add(new MultiblendOptimizerGlobalConsumptionMaterialData(materialTypedId,
                    mappedDimensionId, siteId, multiblendOptimizerGlobalConsumptionMaterialDataType,
                    solverVariableConsumption
                    ));

            if (stockAndTransferPossible)
            {
                // Groups the ingredient variables and their forecast factors by contract, keeping
                // only contracts with their own analysis. Each contract's consumption variable is
                // later made equal to the weighted sum of its group.
                var x = createConstraintVariables.Where(x => x.Contract != null && x.Contract.HasOwnAnalysis)
                    .GroupBy(x => x.Contract, x => (x.SolverVariable, x.Factor)).ToDictionary(x => x.Key, x => x.ToList());

                // Pairs each contract with the position of its contract-consumption variable in
                // indicesToDataSet, for contracts that appear in the grouping.
                List<(Contract Contract, int Index)> contractIndices = new List<(Contract Contract, int Index)>();

                int marketIndex;
                // Maps a position in indicesToDataSet to the material id from the contract
                // constraint. When recording, this id is used instead of materialTypedId.
                Dictionary<int, NorrorelTypedId> materialTypedIdIndices = new();
                List<(
                    int Index,
                    MultiblendOptimizerGlobalConsumptionMaterialDataType,
                    CreateConstraintTotalVariable,
                    int? dimensionId,
                    double price
                    )> indicesToDataSet = new();

                // Market variables are priced 0 here and use no subtype filter. marketIndex is the
                // position of the current dimension's market variable, or -1.
                marketIndex = CreateVariables(origginalConsumptionVariableName,
                    MultiblendOptimizerGlobalConsumptionMaterialDataType.Market,
                    MultiblendOptimizerGlobalConsumptionMaterialDataType.MarketTransfer,
                    "Market",
                    mappedDimensionId,
                    materialTypedId, siteId,
                    prefix,
                    marketMinimum, marketMaximum, 0, siteDimension,
                    materialMarketTransferConstraints,
                    indicesToDataSet);

                // A zero stockPrice only suppresses the direct Stock variable. Stock transfers
                // matching the Stock subtype are still added when any exist.
                CreateVariables(stockPrice == 0
                        ? null
                        : $"{prefix}Stock_{siteDimension}_" + materialTypedId.Id,
                    MultiblendOptimizerGlobalConsumptionMaterialDataType.Stock,
                    MultiblendOptimizerGlobalConsumptionMaterialDataType.StockTransfer,
                    "Stock",
                    mappedDimensionId,
                    materialTypedId, siteId,
                    prefix,
                    stockMinimum, stockMaximum, stockPrice, siteDimension,
                    materialStockTransferConstraints, indicesToDataSet,
                    x => x.DomainSubTypeName == BestmixStockSubType.Stock.Name);
                // Same as the stock call but for contract stock, filtered to the Contract subtype
                // with its own price and bounds.
                CreateVariables(contractStockPrice == 0
                        ? null
                        : $"{prefix}ContractStock_{siteDimension}_" + materialTypedId.Id,
                    MultiblendOptimizerGlobalConsumptionMaterialDataType.ContractStock,
                    MultiblendOptimizerGlobalConsumptionMaterialDataType.ContractStockTransfer,
                    "ContractStock",
                    mappedDimensionId,
                    materialTypedId, siteId,
                    prefix,
                    contractStockMinimum, contractStockMaximum, contractStockPrice, siteDimension,
                    materialStockTransferConstraints, indicesToDataSet,
                    x => x.DomainSubTypeName == BestmixStockSubType.Contract.Name);


                // Contract variables are created only when both the contract list and the
                // constraint collection have entries.
                if (contracts.IsNotNullOrEmpty() && contractMaterialConstraints.IsNotNullOrEmpty())
                {
                    foreach (var contract in contracts)
                    {
                        // Builds a key object just to obtain its DomainKey, then replaces it with
                        // the stored constraint for that key, which may be null.
                        var materialConstraint = CreateContractConstraint(contract.GetTypedId(), siteId, mappedDimensionId);
                        materialConstraint = contractMaterialConstraints.GetByDomainKey(materialConstraint.DomainKey);
                        if (materialConstraint != null && materialConstraint.Use)
                        {

                            // With fixContractOnZero, the bounds are 0 and 0 whatever the
                            // constraint says. The price is the contract's visual price for this
                            // site scaled by priceFactor. Index1 is -1 only if the name were null,
                            // which this interpolated name never is.
                            var index1 = CreateVariablesWithoutTransfer(
                                $"{prefix}Contract{contract.Id}_{siteDimension}_" + materialTypedId.Id,
                                MultiblendOptimizerGlobalConsumptionMaterialDataType.ContractConsumption, 
                                fixContractOnZero ? 0 : materialConstraint?.Minimum,
                                fixContractOnZero ? 0 : materialConstraint?.Maximum,
                                contract.PriceData.VisualPriceForSite(siteId) * priceFactor,
                                indicesToDataSet);

                            materialTypedIdIndices.Add(index1, materialConstraint.MaterialTypedId);

                            if (x.ContainsKey(contract))
                            {
                                contractIndices.Add((contract, index1));
                            }
                        }
                    }
                }

                // The second constraint has just one coefficient: the consumption variable created
                // above, with factor 1.
                createConstraintVariables = new List<CreateConstraintVariable>
                {
                    new CreateConstraintVariable(solverVariableConsumption, 1)
                };

                double constant = origginalConsumptionVariableName == null && fixedAmount != 0
                    ? -fixedAmount
                    : 0;
                // Consumption2 balances the consumption variable against every market, stock,
                // transfer and contract variable collected in indicesToDataSet, in that list's
                // order.
                consumptionVariableName = prefix + $"Consumption2_{siteDimension}_" + materialTypedId.Id;

                var createdVariables = CreateConstraint(model, subModel, consumptionVariableName, indicesToDataSet.Select(x => x.Item3),
                        createConstraintVariables, constant, subOptimal, optimizer, maxCost, relaxVariables,
                        globalConstraintsAsConstraint);


                // Forces the current dimension's market variable to at least fixedAmount, but only
                // when more than one variable was created. For example, fixedAmount 10 adds market
                // ≥ 10.
                if (marketIndex != -1 && createdVariables.Count >= 2 && fixedAmount > 0)
                    subModel.SolverMatrix.AddConstraint(createdVariables[marketIndex].Name,
                        createdVariables[marketIndex] >= fixedAmount);

                // For each contract with own-analysis ingredients, adds an equality: contract
                // variable = sum of factor × ingredient variable. For example, factors 2 and 3 on
                // a and b give sv = 2a + 3b.
                foreach (var contractIndex in contractIndices)
                {
                    var sv = createdVariables[contractIndex.Index];

                    var terms = x[contractIndex.Contract];

                    SolverTerm term = -sv;

                    foreach (var varaibaleWithFactor in terms)
                    {
                        SolverTerm.Add(ref term, varaibaleWithFactor.Factor * varaibaleWithFactor.SolverVariable);
                    }

                    // The constraint is named after the contract variable, and the bounds 0..0
                    // make the difference exactly zero.
                    subModel.SolverMatrix.AddConstraint(sv.Name, 0 <= term <= 0);
                }

                // Each collected entry is recorded with its source dimension (null for
                // non-transfer variables) and its recorded price. The variable is picked by the
                // stored position, which relies on createdVariables following indicesToDataSet's
                // order.
                foreach (var data in indicesToDataSet)
                {
                    globalConsumptionMaterialDatas.Add(new MultiblendOptimizerGlobalConsumptionMaterialData(
                        materialTypedIdIndices.GetValueForKey(data.Index) ?? materialTypedId,
                        data.dimensionId,
                        mappedDimensionId, siteId, data.Item2,
                        createdVariables[data.Item1],
                        data.price));
                }
            }

        }

        /// <summary>
        /// Appends either one direct variable or one variable per matching transfer rule to
        /// totalVariables. It returns the position of the variable for the current dimension, or
        /// -1. The variableName argument is used only when no transfer rule matches.
        /// </summary>
        private static int CreateVariables<T>(string variableName,
            MultiblendOptimizerGlobalConsumptionMaterialDataType multiblendOptimizerGlobalConsumptionMaterialDataType,
            MultiblendOptimizerGlobalConsumptionMaterialDataType
                multiblendOptimizerGlobalConsumptionMaterialDataTypeTransfer,
            string constraintName, int? currentDimensionId, NorrorelTypedId materialTypedId, int siteId,
            string prefix,double? minimumCurrentDimension,
            double? maximumCurrentDimension,
            double price,
            string name,
            BlobValueCollection<T> materialTransferConstraints,
            List<(
                int Index,
                MultiblendOptimizerGlobalConsumptionMaterialDataType,
                CreateConstraintTotalVariable,
                int? dimensionId,
                double price
                )> totalVariables, Func<T, bool> filter = null)
            where T : BlobValue, IHasMaterialTypedId, IHasSite,
            IHasTransfer, IHasUseMinMaxLowerUpperLimit, new()
        {
            var index = -1;

            // Transfer rules are looked up only for a real site. They must match the material and
            // site, target this dimension, and pass the optional filter; a null collection also
            // yields null.
            var items = (siteId != -1)
                ? materialTransferConstraints
                    ?.Where(x => Equals(x.MaterialTypedId, materialTypedId)
                                 && x.SiteId == siteId
                                 && x.ToDimensionId == currentDimensionId
                                 && (filter == null || filter(x)))
                    .ToList()
                : null;

            // With no matching rules, falls back to a single direct variable. A null variableName
            // then adds nothing and returns -1.
            if (items.IsNullOrEmpty())
            {
                index = CreateVariablesWithoutTransfer(variableName,
                    multiblendOptimizerGlobalConsumptionMaterialDataType, minimumCurrentDimension, maximumCurrentDimension, price, totalVariables);
            }
            else
            {
                foreach (var materialTransfer in items)
                {
                    // For example, prefix "P_", constraintName "Market", source dimension 4, name
                    // "Site_3_p" and material 12 give "P_MarketTransferFrom4_Site_3_p_12".
                    var variableNameCurrent =
                        $"{prefix}{constraintName}TransferFrom{materialTransfer.FromDimensionId}_{name}_{materialTypedId.Id}";
                    double? min = 0;
                    double? max = 0;
                    // Only a transfer from the current dimension to itself gets the caller's
                    // bounds and sets the returned index. Transfers from other dimensions get
                    // minimum and maximum 0.
                    if (materialTransfer.FromDimensionId == currentDimensionId)
                    {
                        index = totalVariables.Count;
                        min = minimumCurrentDimension;
                        max = maximumCurrentDimension;
                    }
                    // The tuple Index equals the entry's list position. The variable is priced at
                    // the transfer Cost (0 when missing), and the recorded price is Price minus
                    // Cost, so Cost 3 and Price 10 give 7. If either is missing, the recorded
                    // price is 0.
                    totalVariables.Add((totalVariables.Count,
                        multiblendOptimizerGlobalConsumptionMaterialDataTypeTransfer,
                        new CreateConstraintTotalVariable(
                            variableNameCurrent,
                            min, max,
                            materialTransfer.Cost ?? 0
                        ),  materialTransfer.FromDimensionId, (materialTransfer.Price - materialTransfer.Cost) ?? 0));
                }
            }

            return index;
        }

        /// <summary>
        /// Appends one entry when a name is given and returns its position, otherwise -1. The price
        /// goes into the total variable, while the tuple's dimension is null and its recorded price
        /// is 0.
        /// </summary>
        private static int CreateVariablesWithoutTransfer(string variableName,
            MultiblendOptimizerGlobalConsumptionMaterialDataType multiblendOptimizerGlobalConsumptionMaterialDataType,
            double? minimumCurrentDimension,
            double? maximumCurrentDimension, double price,
            List<(
                int Index,
                MultiblendOptimizerGlobalConsumptionMaterialDataType,
                CreateConstraintTotalVariable,
                int? dimensionId,
                double price
                )> totalVariables)
        {
            int index = -1;
            if (variableName != null)
            {
                index = totalVariables.Count;
                totalVariables.Add((totalVariables.Count,
                    multiblendOptimizerGlobalConsumptionMaterialDataType,
                    new CreateConstraintTotalVariable(
                        variableName,
                        minimumCurrentDimension, maximumCurrentDimension, price), null, 0
                ));
            }

            return index;
        }
    }
}
