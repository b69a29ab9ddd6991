/*
 * Applies edits to global multiblend limits on an already built solver model: consolidated
 * material consumption limits, market, stock and contract-stock transfer limits, and a market
 * price setter. When CanRestart(false) allows it, a setter updates the domain constraint object
 * and the bounds of the matching solver variable in place, then calls EnsureSolverStatusRestart.
 * When the model cannot restart, no matching variable exists, or a new domain constraint had to be
 * added, it calls EnsureSolverStatusRebuild instead. Missing consolidated constraints are built
 * lazily into a solver sub-model. Variables are found through the entries in
 * _sharedState.GlobalConsumptionMaterialDatas.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.Solver;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Optimization.Solvers;
using System.Collections.Concurrent;

namespace Bestmix.Business.Helpers.Multiblend;

public partial class MultiblendOptimizer
{
    #region methodes

    /// <summary>
    /// Returns the consolidated-consumption entry for this material, site and mapped dimension,
    /// building it first if needed. If the entry is missing, it finds or adds the matching domain
    /// constraint, lets setConstraint edit it, and builds its solver constraints. It then looks the
    /// entry up again, so the result is still null if the builder added no matching entry.
    /// </summary>
    private async Task<MultiblendOptimizerGlobalConsumptionMaterialData?> CreateGlobalConsolidatedMaterialConstraintIfNeeded(
        SolverSubModel? subModel,
        FormulaProjectConsolidatedMaterialConstraintCollection consolidatedMaterialConstraints,
        List<MultiblendOptimizerGlobalConsumptionMaterialData> globalConsumptionMaterialDatas,
        NorrorelTypedId materialTypedId,
        int siteId,
        int dimensionId,
        int? mappedDimensionId,
        bool exitIfNullConstraint,
        bool subOptimal,
        Optimizer? optimizer,
        double maxCost,
        List<SolverVariable>? relaxVariables,
        Dictionary<SolverVariable, SolverConstraint>? globalConstraintsAsConstraint,
        Action<FormulaProjectConsolidatedMaterialConstraint>? setConstraint = null,
        List<MultiblendFormulaIngredientData>? formulaIngredientDatasIncludes = null,
        Func<ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double>>? getFixedConsolidatedAmountsMaterials = null
        )
    {
        // Matches on the mapped dimension, not the raw dimensionId, so dimensions mapped onto the
        // same target share one entry.
        MultiblendOptimizerGlobalConsumptionMaterialData? GetData() => globalConsumptionMaterialDatas
            .FirstOrDefault(p => p.MaterialTypedId == materialTypedId && p.SiteId == siteId && p.MappedToDimensionId == mappedDimensionId && p.MultiblendOptimizerGlobalConsumptionMaterialDataType == MultiblendOptimizerGlobalConsumptionMaterialDataType.ConsolidatedMaterialConsumptionConstraint);

        var data = GetData();

        if (data == null)
        {
            // Lets a caller skip creation; SetGlobalConsolidatedMaterialConstraint passes true
            // when the new value is null, so clearing a bound never builds a constraint.
            if (exitIfNullConstraint) return null;

            //Constraint
            var selectedConstraints = consolidatedMaterialConstraints.Where(p => p.MaterialTypeName == materialTypedId.DomainTypeName && p.Id == materialTypedId.Id
                && (siteId != -1 ? p.SiteId == siteId : p.SiteId == siteId) && p.DimensionId == mappedDimensionId).ToList();
            // Only the first match is used, so if the collection holds several constraints with
            // the same key, only one of them is edited and built.
            var selectedConstraint = selectedConstraints.FirstOrDefault();

            // Adding the new constraint to the shared collection means later calls with the same
            // key find it instead of adding a duplicate.
            if (selectedConstraint == null)
            {
                selectedConstraint = new(materialTypedId.DomainTypeName, materialTypedId.Id, siteId, mappedDimensionId) { };
                consolidatedMaterialConstraints.Add(selectedConstraint);
                selectedConstraints.Add(selectedConstraint);
            }

            if (selectedConstraint != null)
            {
                // A sub-model created here is committed at the end of this method; a sub-model
                // passed in by the caller is left for the caller to commit.
                var commitSubModel = subModel == null;
                subModel ??= new SolverSubModel(_sharedState.SolverModel);

                // Runs before the constraints are built, so the builder already reads the edited
                // Minimum or Maximum.
                setConstraint?.Invoke(selectedConstraint);

                // Wraps the single constraint so the builder creates constraints for this key
                // only, not for the whole collection.
                FormulaProjectConsolidatedMaterialConstraintCollection formulaProjectConsolidatedMaterialConstraints = [selectedConstraint];

                (var allFormulaIngredientDatas, var allFixedAmountsMaterials) = await GetDataForIncludeConstraint(dimensionId, materialTypedId, p => getFixedConsolidatedAmountsMaterials?.Invoke(), false, formulaIngredientDatasIncludes);

                // Without a caller getter, each call returns a new ConcurrentDictionary filled
                // from the fixed amounts just fetched, so the builder cannot change the fetched
                // set.
                getFixedConsolidatedAmountsMaterials ??= () => new ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double>(allFixedAmountsMaterials);

                // For a specific site, the builder keeps site ids other than -1 unchanged. For -1
                // it keeps only -1 entries, maps every site to -1, and turns off the sub-optimal
                // flag, optimizer, cost and relax lists.
                if (siteId != -1)
                {
                    CreateConsolidatedConsumptionConstraints(_sharedState.SolverModel, subModel, mappedDimensionId, formulaProjectConsolidatedMaterialConstraints, globalConsumptionMaterialDatas, allFormulaIngredientDatas
                        , p => p != -1, p => p
                       , getFixedConsolidatedAmountsMaterials(), subOptimal, optimizer, maxCost, relaxVariables, globalConstraintsAsConstraint);
                }
                else
                {
                    CreateConsolidatedConsumptionConstraints(_sharedState.SolverModel, subModel, mappedDimensionId, formulaProjectConsolidatedMaterialConstraints, globalConsumptionMaterialDatas, allFormulaIngredientDatas
                    , p => p == -1, p => -1
                    , getFixedConsolidatedAmountsMaterials(), false, null, 0, null, null);
                }

                if (commitSubModel) _sharedState.SolverModel.CommitSubModel(subModel);

                // The builder adds entries to globalConsumptionMaterialDatas, so a second lookup
                // picks up the entry just created.
                data = GetData();
            }
        }

        return data;
    }

    /// <summary>
    /// Changes one bound of a consolidated material constraint, updating the domain object and the
    /// solver variable without a full rebuild when possible.
    /// </summary>
    public async Task SetGlobalConsolidatedMaterialConstraint(FormulaProjectConsolidatedMaterialConstraintCollection consolidatedMaterialConstraints, NorrorelTypedId materialTypedId, int siteId, int dimensionId, string fieldName, double? value
        )
    {
        var rebuildModel = false;

        if (CanRestart(false))
        {
            var formulaDataVisualValuesHelper = new FormulaDataVisualValuesHelper(_businessServices);
            var unitConverterConsumption = await formulaDataVisualValuesHelper.GetUnitConverterConsumption();

            var mappedDimensionHelper = new RecipeMultiblendDimensionHelper(_recipeMultiblend);
            // The mapped id is used to look up the entry, while the raw dimensionId is still used
            // to fetch ingredient data.
            var mappedDimensionId = mappedDimensionHelper.GetMappedDimensionId(dimensionId);

            var data = await CreateGlobalConsolidatedMaterialConstraintIfNeeded(
                    null
                    , consolidatedMaterialConstraints
                    , _sharedState.GlobalConsumptionMaterialDatas, materialTypedId, siteId, dimensionId, mappedDimensionId, value == null, false, null, 0d, null, null,
                p =>
                {
                    // An unknown fieldName leaves the domain constraint unchanged. The Visual
                    // fields are in display units and are divided back to base units: with a
                    // factor of 1000, a VisualMaximum of 5000 stores Maximum 5.
                    switch (fieldName)
                    {
                        case "Minimum":
                            p.Minimum = value;
                            break;
                        case "Maximum":
                            p.Maximum = value;
                            break;
                        case "VisualMinimum":
                            p.Minimum = value / MaterialConstraintFactor(unitConverterConsumption);
                            break;
                        case "VisualMaximum":
                            p.Maximum = value / MaterialConstraintFactor(unitConverterConsumption);
                            break;
                    }
                }
                );

            // A null variable makes SetGlobalConstraint call EnsureSolverStatusRebuild rather than
            // edit a bound.
            SetGlobalConstraint(unitConverterConsumption, data?.SolverVariable, fieldName, value);
        }
        else rebuildModel = true;

        if (rebuildModel) EnsureSolverStatusRebuild();
    }

    /// <summary>
    /// Makes no in-place edit; any change in use is applied only through a rebuild.
    /// </summary>
    public void SetGlobalExternalSumUse(int constraintId, int siteId, bool use)
    {
        EnsureSolverStatusRebuild();
    }

    /// <summary>
    /// Like the other use setters, it makes no domain or solver edit here and calls
    /// EnsureSolverStatusRebuild.
    /// </summary>
    public void SetGlobalExternalSumConstraint(FormulaProjectExternalMaterialConstraintCollection ExternalMaterialConstraints, int constraintId, int siteId, int dimensionId, string fieldName, double? value)
    {
        EnsureSolverStatusRebuild();
    }

    /// <summary>
    /// Turning a transfer on or off changes which variables exist, so it is applied only through a
    /// rebuild.
    /// </summary>
    public void SetGlobalTransferMaterialUse(MultiblendOptimizerGlobalConsumptionMaterialDataType multiblendOptimizerGlobalConsumptionMaterialDataType, NorrorelTypedId materialTypedId, int siteId, int fromDimensionId, int toDimensionId, bool use)
    {
        EnsureSolverStatusRebuild();
    }

    /// <summary>
    /// Changes a bound of a market-transfer, sell-stock or buy-market limit between two dimensions.
    /// It edits the matching solver variable in place, or calls EnsureSolverStatusRebuild when that
    /// is not possible.
    /// </summary>
    public async Task SetGlobalTransferMaterialConstraint(MultiblendOptimizerGlobalConsumptionMaterialDataType multiblendOptimizerGlobalConsumptionMaterialDataType, NorrorelTypedId materialTypedId, int siteId, int fromDimensionId, int toDimensionId, string fieldName, double? value)
    {
        var rebuildModel = false;

        // The global variable of a kind for this material and site in a dimension, optionally only
        // the one coming from a given source dimension.
        MultiblendOptimizerGlobalConsumptionMaterialData? GetSetGlobalTransferMaterial(MultiblendOptimizerGlobalConsumptionMaterialDataType type, int dimensionId, int? sourceDimensionId = null)
            => _sharedState.GlobalConsumptionMaterialDatas?.FirstOrDefault(p => p.MultiblendOptimizerGlobalConsumptionMaterialDataType == type && p.MaterialTypedId == materialTypedId && p.SiteId == siteId
                && p.MappedToDimensionId == dimensionId && (sourceDimensionId == null || p.MappedFromDimensionId == sourceDimensionId));

        if (CanRestart(false))
        {
            // Under the priority rule, a BuyMarket edit when a Stock variable exists, or a
            // MarketTransfer edit when a Market or Stock variable exists, is applied by rebuilding
            // only. These variables are looked up in the source dimension, with no source filter.
            if (_usePriorityRule && (multiblendOptimizerGlobalConsumptionMaterialDataType == MultiblendOptimizerGlobalConsumptionMaterialDataType.BuyMarket && GetSetGlobalTransferMaterial(MultiblendOptimizerGlobalConsumptionMaterialDataType.Stock, fromDimensionId) != null
                                                        || multiblendOptimizerGlobalConsumptionMaterialDataType == MultiblendOptimizerGlobalConsumptionMaterialDataType.MarketTransfer && (GetSetGlobalTransferMaterial(MultiblendOptimizerGlobalConsumptionMaterialDataType.Market, fromDimensionId) != null || GetSetGlobalTransferMaterial(MultiblendOptimizerGlobalConsumptionMaterialDataType.Stock, fromDimensionId) != null)))
            {
                rebuildModel = true;
            }
            else
            {
                var formulaDataVisualValuesHelper = new FormulaDataVisualValuesHelper(_businessServices);
                var unitConverterConsumption = await formulaDataVisualValuesHelper.GetUnitConverterConsumption();

                var mappedDimensionHelper = new RecipeMultiblendDimensionHelper(_recipeMultiblend);

                IHasMinMaxLowerUpperLimit? domainValue = null;

                // Each handled type finds its domain constraint by domain key. If none exists, a
                // new one is added and a rebuild is forced, because the solver has no variable for
                // it yet.
                switch (multiblendOptimizerGlobalConsumptionMaterialDataType)
                {
                    case MultiblendOptimizerGlobalConsumptionMaterialDataType.MarketTransfer:

                        var marketTransferConstraint = CreateMarketTransferConstraint(materialTypedId, siteId, fromDimensionId, toDimensionId);
                        domainValue = _recipeMultiblend.MaterialMarketTransferConstraints.GetByDomainKey(marketTransferConstraint.DomainKey);
                        if (domainValue == null)
                        {
                            _recipeMultiblend.MaterialMarketTransferConstraints.Add(marketTransferConstraint);
                            domainValue = marketTransferConstraint;
                            rebuildModel = true;
                        }
                        break;
                    case MultiblendOptimizerGlobalConsumptionMaterialDataType.SellStock:

                        // SellStock and BuyMarket both live in MaterialStockTransferConstraints
                        // but are created by different factory methods, so their domain keys are
                        // kept apart.
                        var transferConstraintSS = CreateStockTransferConstraint(materialTypedId, siteId, fromDimensionId, toDimensionId);
                        domainValue = _recipeMultiblend.MaterialStockTransferConstraints.GetByDomainKey(transferConstraintSS.DomainKey);
                        if (domainValue == null)
                        {
                            _recipeMultiblend.MaterialStockTransferConstraints.Add(transferConstraintSS);
                            domainValue = transferConstraintSS;
                            rebuildModel = true;
                        }
                        break;
                    case MultiblendOptimizerGlobalConsumptionMaterialDataType.BuyMarket:

                        var transferConstraintBM = CreateContractStockTransferConstraint(materialTypedId, siteId, fromDimensionId, toDimensionId);
                        domainValue = _recipeMultiblend.MaterialStockTransferConstraints.GetByDomainKey(transferConstraintBM.DomainKey);
                        if (domainValue == null)
                        {
                            _recipeMultiblend.MaterialStockTransferConstraints.Add(transferConstraintBM);
                            domainValue = transferConstraintBM;
                            rebuildModel = true;
                        }
                        break;
                    // Other types get no domain edit: domainValue stays null and the change is
                    // applied by rebuilding only.
                    default:
                        rebuildModel = true;
                        break;
                }

                if (domainValue != null)
                {
                    switch (fieldName)
                    {
                        case "Minimum":
                            domainValue.Minimum = value;
                            break;
                        case "Maximum":
                            domainValue.Maximum = value;
                            break;
                        case "VisualMinimum":
                            domainValue.Minimum = value / MaterialConstraintFactor(unitConverterConsumption);
                            break;
                        case "VisualMaximum":
                            domainValue.Maximum = value / MaterialConstraintFactor(unitConverterConsumption);
                            break;
                    }
                }

                // When a rebuild is already due, the variable is left null, so SetGlobalConstraint
                // also calls EnsureSolverStatusRebuild and makes no bound edit. Otherwise the
                // lookup pairs toDimensionId with source fromDimensionId.
                var data = rebuildModel ? null : GetSetGlobalTransferMaterial(multiblendOptimizerGlobalConsumptionMaterialDataType, toDimensionId, fromDimensionId);
                SetGlobalConstraint(unitConverterConsumption, data?.SolverVariable, fieldName, value);
            }
        }
        else rebuildModel = true;

        if (rebuildModel) EnsureSolverStatusRebuild();
    }

    /// <summary>
    /// Sets one bound of a solver variable in place and keeps its other bound. It reads the current
    /// Minimum and Maximum, replaces the side named by fieldName, caps the maximum at upperBound,
    /// and then calls EnsureSolverStatusRestart.
    /// </summary>
    private void SetGlobalConstraint(UnitConverterConsumption unitConverterConsumption, SolverVariable? solverVariable, string fieldName, double? value, double? upperBound = null)
    {
        var rebuildModel = false;

        if (solverVariable == null)
        {
            rebuildModel = true;
            //Ca arrive quand les variables globales ne sont pas définies parce qu'il y a un 0 dans une dimension.
            //Normal que la dimension soit à 0, donc ces variables sont à 0 et on pouvait les enlever mais avec des deltas, ca complique la régénération du modèle
            //On ne désactive donc pas ces variables, mais elles sont tjs à 0 et donc on sort
            //La corrrection est optimale.
            //Si on relache les contraintes à chaque fois, ou si on passe en REGULAR au lieu de INCREMENTAL, on retombe sur le cas normal où les contraintes sont recréées et ces contraintes globales aussi
            //On va partout voir si il y a le aumoins qui reforce ces contraintes.
        }
        else
        {
            // Starting from the current bounds keeps the untouched side as it is. A null value
            // clears the side named by fieldName.
            double? minimum = solverVariable.Minimum;
            double? maximum = solverVariable.Maximum;

            switch (fieldName)
            {
                case "Minimum":
                    minimum = value;
                    break;
                case "Maximum":
                    maximum = value;
                    break;
                case "VisualMinimum":
                    minimum = value / MaterialConstraintFactor(unitConverterConsumption);
                    break;
                case "VisualMaximum":
                    maximum = value / MaterialConstraintFactor(unitConverterConsumption);
                    break;
            }

            // Example: current bounds 2 and 10, a Maximum edit to 20 with upperBound 15 gives 15;
            // with no maximum, the cap of 15 is applied as well.
            if (upperBound != null && (maximum == null || maximum > upperBound)) maximum = upperBound;

            _sharedState.SolverModel.Solver.SetVariableBound(solverVariable, minimum, maximum);

            // A bound change keeps the model structure, so a restart is enough and no rebuild is
            // needed.
            EnsureSolverStatusRestart();
        }

        if (rebuildModel) EnsureSolverStatusRebuild();
    }

    /// <summary>
    /// The display value of one base unit. Dividing a display value by it converts back to base
    /// units.
    /// </summary>
    private double MaterialConstraintFactor(UnitConverterConsumption unitConverterConsumption)
        => unitConverterConsumption.ConvertValueFromBaseToUnitSystem(1d)!.Value;

    /// <summary>
    /// Builds the price converter, costs helper and dimension helper, then hands over to the
    /// overload. It passes the recipe's ExecuteSingleBlendOptimization flag and the caller's
    /// setSamePricelistPrice.
    /// </summary>
    public async Task SetGlobalMaterialMarketPrice(NorrorelTypedId materialTypedId, int siteId, int dimensionId, bool setSamePricelistPrice = true)
    {
        var unitPriceConverter = await UnitConverterFactory.BuildUnitPriceConverter(_businessServices);
        var costsHelper = new CostsHelper(_businessServices, unitPriceConverter);

        var mappedDimensionHelper = new RecipeMultiblendDimensionHelper(_recipeMultiblend);

        await SetGlobalMaterialMarketPrice(unitPriceConverter, costsHelper, mappedDimensionHelper, materialTypedId, siteId, dimensionId, _recipeMultiblend.ExecuteSingleBlendOptimization, true, true, setSamePricelistPrice);
    }

    #endregion
}
