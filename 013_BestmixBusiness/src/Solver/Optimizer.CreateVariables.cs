/*
 * Builds the solver columns for one formula and, by calling itself for every include, for the
 * whole tree of formulas beneath it. Each call derives per-level state from what its caller hands
 * down: evaporation factors, id trees, the topmost fixed formula, and the blocked and concentrate
 * flags. It then adds one variable and column per usable ingredient or lot, and one per contract
 * with its own analysis, prices them, and descends into the includes. Lists and dictionaries that
 * belong to one branch are copied before they change. The sub-model, the visited-entity list and
 * the concurrent collections are shared by all calls. On an error the sub-model's Error is set and
 * null is returned, and each caller up the chain stops there.
 */
using System.Collections.Concurrent;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Customer;
using Bestmix.Domain.Blobs.Swing.Constraints;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Optimization;
using Bestmix.Optimization.Solvers;

namespace Bestmix.Business.Solver;

public sealed partial class Optimizer
{
    /// <summary>
    /// Returns this entity's columns followed by those of its includes, or null with subModel.Error
    /// set. Every null return sets the error first, which lets callers test the error and then use
    /// the result without a null check. fixedTotalAmount is the share of the topmost fixed formula
    /// that reaches this entity. Recursive calls pass relative as true and pass no swing
    /// constraints and no contracts, so those only act at the level the outside caller starts from.
    /// </summary>
    private List<SolverColumn>? CreateVariables(
        SolverSubModel subModel,
        int? mappedDimensionId,
        ICanOptimize mainEntity,
        ICanOptimize firstLevelEntity,
        NorrorelTypedId topFixedTypedId,
        string topFixedTree,
        double fixedTotalAmount,
        string parentEntityIds,
        ICanOptimize entity,
        AnalysisValueCollection? historicalAnalysis,
        bool useSupply,
        bool hasHistoricalPrice,
        bool hasEvaporationTillSub,
        Dictionary<NorrorelTypedId, double> evaporationFactors,
        bool isConcentrate,
        Dictionary<NorrorelTypedId, SwingMaterialConstraint>? swingMaterialConstraintsByMaterialTypedId,
        ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, PriceData>>>> pricesCacheByCustomerSiteAndPriceListId,
        List<IngredientAnalysisValues> analyses,
        List<(string ParentEntityIds, NorrorelTypedId EntityTypedId, bool IsConcentrate, bool IsBlocked, bool HasEvaporationTill, bool HasEvaporationTillSub)> entityTypedIds,
        List<Tuple<string?, NorrorelTypedId>> entityIdTree,
        List<Tuple<string?, NorrorelTypedId>> baseIdTree,
        bool relative,
        bool absolutePrice,
        bool setPriceMainLevel,
        bool isBlocked,
        bool hasTotalOnSub,
        bool addPrefix,
        string dimensionPrefix,
        bool pricesWithCosts,
        HashSet<NorrorelTypedId>? optimizableRecipesThatOccurMultipleTimes,
        ConcurrentBag<SolverColumnsForFormula> allSolverColumnsForIncludedRecipesThatOccurMultipleTimes,
        ConcurrentDictionary<SolverVariable, (int? Rank, int Step, int Stage, double OriginalLowerBound, double OriginalUpperBound)>? overlayPrices,
        Func<NorrorelTypedId, NorrorelTypedId> determineMaterialTypedIdGroup,
        ConcurrentDictionary<RestartLocalMaterialKey, RestartLocalMaterialData>? restartLocalMaterialDatas,
        ConcurrentDictionary<RestartLocalMaterialKey, RestartLocalSwingData>? restartLocalMaterialSwingDatas,
        ConcurrentQueue<FormulaMessageRow>? unavailableMaterialsToReport,
        MaterialDiscountsCollection materialDiscounts,
        Dictionary<int, List<Contract>>? contractsByIngredientId)
    {
        var mainMaterialConstraint = default(MainMaterialConstraint?);
        var amount = default(double);

        var isMain = mainEntity.IsMain(entity);

        // A non-main entity that uses a historical or manually entered analysis supplies its own
        // stored analysis. The value is handed to every include below, so the whole sub-tree is
        // then computed from it instead of from per-material analyses. An analysis already handed
        // down from above is kept.
        if (historicalAnalysis is null && !isMain)
        {
            if (entity.UseAnalysisOptionName == BestmixProductMasterUseOption.Historical.Name
                || entity.AllowManualAnalysis)
            {
                historicalAnalysis = entity.Analysis;
                // Supply data is used only when the analysis was entered manually; a purely
                // historical analysis sets this to false.
                useSupply = entity.AllowManualAnalysis;
            }
        }

        // Flags are OR-ed, so a setting on any ancestor holds for the whole sub-tree below it.
        hasHistoricalPrice |= entity.HasHistoricalPrice;

        if (!isMain)
        {
            // Only sub-levels feed the inherited flag. The main formula's own evaporation-till
            // setting counts for its own columns through hasEvaporationTill below, but it is not
            // passed on.
            hasEvaporationTillSub |= entity.HasEvaporationTill;
        }

        var hasEvaporationTill = hasEvaporationTillSub || entity.HasEvaporationTill;

        var mainTypedId = mainEntity.GetTypedId();
        var entityTypedId = entity.GetTypedId();
        // A cloned entity is traced back to the formula it was cloned from, keeping the same
        // domain type, so the columns and the multiple-occurrence check can group clones with
        // their source.
        var baseTypedId = entity.CloneFromId == 0
            ? entityTypedId
            : NorrorelTypedId.Create(entityTypedId.DomainTypeName, entity.CloneFromId);

        // The dictionary is copied before it is extended, so the caller's instance and sibling
        // branches keep their own factors. The entity's factor is added, and then every entry, the
        // new one included, is multiplied by it. If the entity is already present, nothing is
        // rescaled.
        if (!evaporationFactors.ContainsKey(entityTypedId))
        {
            evaporationFactors = new Dictionary<NorrorelTypedId, double>(evaporationFactors);

            var evaporationFactor = entity.OptimizationEvaporationFactor;
            evaporationFactors.Add(entityTypedId, evaporationFactor);

            evaporationFactors.Keys.ToList().ForEach(x =>
                {
                    evaporationFactors[x] *= evaporationFactor;
                }
            );
        }

        // Both trees are copied for the same reason as the factors: each call appends its own
        // level, and siblings must not see each other's entries.
        entityIdTree = new List<Tuple<string?, NorrorelTypedId>>(entityIdTree);
        entityIdTree.Add(new Tuple<string?, NorrorelTypedId>(parentEntityIds, entityTypedId));

        baseIdTree = new List<Tuple<string?, NorrorelTypedId>>(baseIdTree);
        baseIdTree.Add(new Tuple<string?, NorrorelTypedId>(parentEntityIds, baseTypedId));

        var solverColumns = new List<SolverColumn>();

        var hasAbsoluteComposition = entity.HasAbsoluteComposition || entity.HasEvaporationTill;

        // Blocking is inherited, so once a level is blocked every level below it is too; the
        // combined value feeds IsFixed.
        isBlocked |= IsBlocked(entity);
        var isFixed0 = IsFixed(OptimizationOn(mainEntity), isConcentrate, mainEntity, entity, isBlocked);

        var ingredientAppendix = hasAbsoluteComposition
            ? ""
            : "";
        var prefix = dimensionPrefix;

        // Nested levels get a prefix built from the parent path, so variable ids stay distinct per
        // path. For a parent path such as "|Recipe:12|Product:3", the replacements give
        // "_RC_12_PR_3". The leading underscore is dropped by [1..] and a trailing one is added,
        // so the prefix becomes dimensionPrefix + "RC_12_PR_3_".
        if (addPrefix && !string.IsNullOrWhiteSpace(parentEntityIds))
        {
            prefix = prefix + parentEntityIds.Replace("|Recipe:", "_RC_").Replace("|Ration:", "_RA_")
                .Replace("|Product:", "_PR_")[1..] + "_";
        }

        // The first fixed level met on the way down becomes the top fixed formula, with its amount
        // set to 1. Lower levels inherit both values, so once set, the top fixed formula is not
        // replaced by a lower one.
        if (topFixedTypedId is null && isFixed0)
        {
            topFixedTypedId = baseTypedId;
            topFixedTree = $"{prefix}RC_{baseTypedId.Id}";
            fixedTotalAmount = 1;
        }

        // The main formula's constraint is looked up under its own key (material, concentrate,
        // formula), as the column loop below does.
        var materialConstraints = entity.MaterialConstraints
            .Where(x => mainEntity.MainMaterialConstraints is not null &&
                        MaterialConstraintOverlayFilter.ShouldOverlay(
                            x,
                            mainEntity.MainMaterialConstraints.GetByDomainKey(
                                new MainMaterialConstraint(x.MaterialTypeName, x.Id, x.IsConcentrate,
                                    entityTypedId.DomainTypeName, entity.Id).DomainKey))
            )
            .ToList();

        // Warnings about materials dropped by the overlay filter are collected only for formula
        // kinds whose report setting is on: a ration as main formula, a recipe inside a ration or
        // inside any other main formula, and any production order.
        if (unavailableMaterialsToReport is not null)
        {
            if (_rationReportUnavailableMaterials && isMain && mainTypedId.IsRation() ||
                _recipeReportUnavailableMaterials && !isMain && mainTypedId.IsRation() && entityTypedId.IsRecipe() ||
                _recipeReportUnavailableMaterials && !mainTypedId.IsRation() && entityTypedId.IsRecipe() ||
                _productionOrderReportUnavailableMaterials && entityTypedId.IsProductionOrder())
            {
                // Only constraints filtered out above are considered, and of those only the unused
                // ones, so the "with min constraints" warning below is not reached: the
                // machinery-type checks of the version in Optimizer.OtherVersions.cs, which also let
                // used constraints through, need a machinery-type model that exists nowhere.
                foreach (var materialConstraint in entity.MaterialConstraints.Except(materialConstraints)
                             .Where(x => !x.Use)
                        )
                {
                    if (materialConstraint.Use)
                    {
                        unavailableMaterialsToReport.Enqueue(new FormulaMessageRow(entityTypedId,
                            new TokenWithParameters(BestmixToken.WarnMsg_OptimizationUnavailableMaterialsWithMinConstraints)
                                .WithParameter(materialConstraint.Material.Code)
                                .WithParameter(materialConstraint.MaterialDescription)));
                    }
                    else
                    {
                        unavailableMaterialsToReport.Enqueue(new FormulaMessageRow(entityTypedId,
                            new TokenWithParameters(BestmixToken.WarnMsg_OptimizationUnavailableMaterialsWithoutUse)
                                .WithParameter(materialConstraint.Material.Code)
                                .WithParameter(materialConstraint.MaterialDescription)));
                    }
                }
            }
        }

        // From here on only ingredients and lots get columns; includes are handled by the
        // recursion further down.
        materialConstraints = materialConstraints
            .Where(x => x.IsIngredient || x.IsLot)
            .ToList();

        // Per-material analyses are looked up only when no single analysis was handed down or
        // taken from the entity.
        var materialAnalyses = historicalAnalysis is null
            ? GetMaterialAnalyses(entity, analyses, materialConstraints)
            : null;

        foreach (var materialConstraint in materialConstraints)
        {
            // Both values may be null: with no historical analysis and no entry for the material,
            // analysis stays null for the base column.
            var materialAnalysis = materialAnalyses?.GetValueForKey(materialConstraint.MaterialTypedId);
            var analysis = historicalAnalysis ?? materialAnalysis?.Analysis;
            // The first entry stands for the material without a contract; each contract with its
            // own analysis adds a further entry and thus a further column.
            var analysisAndContract =
                new List<(AnalysisValueCollection? Analysis, Contract? Contract)>{(analysis, null)};

            var contracts = default(List<Contract>?);

            // Only ingredients are matched to contracts, by the constraint's id. Recursive calls
            // pass no contracts, so contract columns arise only at the starting level.
            if (materialConstraint.IsIngredient && contractsByIngredientId.IsNotNullOrEmpty())
            {
                contracts = contractsByIngredientId.GetValueForKey(materialConstraint.Id);

                if (contracts.IsNotNullOrEmpty())
                {
                    contracts = contracts.Where(x => x.HasOwnAnalysis).ToList();

                    analysisAndContract.AddRange(contracts.Select(x => (x.Analysis, x)));
                }
            }

            // An enzyme cannot be combined with contracts that carry their own analysis. The check
            // uses the filtered list, so contracts without their own analysis do not trigger it.
            if (materialConstraint.IsEnzyme && contracts.IsNotNullOrEmpty())
            {
                subModel.Error = new TokenWithParameters(BestmixToken.ErrMsg_OptimizeEnzymeAndContract);

                return null;
            }

            foreach (var (analysisToUse, contract) in analysisAndContract)
            {
                var maxAmount = default(double?);
                var minAmount = default(double?);
                var solverConstraintAsBound = SolverColumn.eConstraintAsBound.None;

                // Reset for each entry, so a main-level constraint found for one entry does not
                // carry over into the next.
                mainMaterialConstraint = null;

                var mainMaterialConstraintRatio = 1.0;
                var isZeroConstraint = false;

                // Reassigned so that the ratio lookup and the column below use the current entry's
                // analysis, which for a contract is the contract's own.
                analysis = analysisToUse;

                // A sub-level material can be overridden by a constraint set on the main formula,
                // looked up by material, concentrate flag and this formula's key.
                if (!isMain && mainEntity.MainMaterialConstraints.Any())
                {
                    mainMaterialConstraint = mainEntity.MainMaterialConstraints.GetByDomainKey(
                        new MainMaterialConstraint(materialConstraint.MaterialTypeName, materialConstraint.Id,
                            materialConstraint.IsConcentrate, entity.GetTypedId().DomainTypeName,
                            entity.Id).DomainKey);

                    // On a fixed formula the main-level constraint is rebuilt with only its key
                    // and constraint type, so its own minimum and maximum are not carried into the
                    // fixed case.
                    if (mainMaterialConstraint is not null && isFixed0)
                    {
                        mainMaterialConstraint = new MainMaterialConstraint(mainMaterialConstraint.MaterialTypeName,
                            mainMaterialConstraint.Id, mainMaterialConstraint.IsConcentrate,
                            mainMaterialConstraint.FormulaTypeName, mainMaterialConstraint.FormulaId)
                        {
                            ConstraintTypeName = mainMaterialConstraint.ConstraintTypeName
                        };
                    }
                }

                // When a main-level constraint is present, it takes over from the formula's own
                // constraint for both type and limits.
                var materialConstraintAsHasMaterialConstraint =
                    (IHasMaterialConstraint?)mainMaterialConstraint ?? materialConstraint;

                amount = 0.0;

                // A fixed formula's columns take their amount from its stored composition. At the
                // main level the amount is always pinned. On a sub-level it is pinned only when it
                // lies within _tol of zero, and it is then set to exactly 0.
                if (isFixed0)
                {
                    var compositionValue = entity.Composition.GetByDomainKey(materialConstraint.DomainKey);

                    amount = compositionValue?.AmountAbsolute ?? 0.0;

                    isZeroConstraint = isMain;

                    if (!isZeroConstraint && Math.Abs(amount) < _tol)
                    {
                        amount = 0.0;
                        isZeroConstraint = true;
                    }
                }

                // The amount relative to the top fixed formula. For example, with 0.3 handed down
                // and a stored amount of 0.5, the result is 0.15.
                var restartAmount = fixedTotalAmount * amount;

                var restartLocalKey = default(RestartLocalMaterialKey);
                var restartLocalData = default(RestartLocalMaterialData?);

                // A pinned amount is read in the type given by ReThinkConstraintType; otherwise
                // the effective constraint's own type is used.
                var constraintType = isZeroConstraint
                    ? ReThinkConstraintType(ref mainMaterialConstraint, ref amount)
                    : materialConstraintAsHasMaterialConstraint.ConstraintType;

                if (UseConstraint(constraintType, amount))
                {
                    // A pinned amount becomes equal lower and upper bounds; other constraints use
                    // the bound form.
                    solverConstraintAsBound = isZeroConstraint
                        ? SolverColumn.eConstraintAsBound.LowerUpper
                        : SolverColumn.eConstraintAsBound.Bound;

                    if (isZeroConstraint)
                    {
                        maxAmount = minAmount = amount;
                    }
                    else
                    {
                        // Minimum and maximum come from the limit helper. Either may be null, and
                        // a null stays null through the ratio multiplication below.
                        minAmount = _hasMaterialMinMaxLowerUpperLimit.ActualMinimum(
                            materialConstraintAsHasMaterialConstraint);
                        maxAmount =
                            _hasMaterialMinMaxLowerUpperLimit.ActualMaximum(
                                materialConstraintAsHasMaterialConstraint);

                        // Main-level limits cannot be combined with an evaporation-till level
                        // above this one, so the whole build stops here.
                        if ((maxAmount.HasValue || minAmount.HasValue) && mainMaterialConstraint is not null &&
                            hasEvaporationTillSub)
                        {
                            subModel.Error =
                                new TokenWithParameters(BestmixToken.ErrMsg_OptimizeMainConstraintAndEvaporationTill);

                            return null;
                        }

                        // The ratio converts the constraint's unit into the column's unit.
                        // Dry-matter and reference-nutrient constraints divide by the material's
                        // content of that nutrient, so a minimum of 10 with a dry-matter value of
                        // 0.88 becomes about 11.36.
                        var nutrientIdToDetermineRatio = default(int?);

                        if (constraintType == BestmixFormulaMaterialConstraintType.AbsoluteDM)
                        {
                            nutrientIdToDetermineRatio = _nutrientDryMatterId;
                        }
                        else if (constraintType == BestmixFormulaMaterialConstraintType.AbsoluteRef)
                        {
                            nutrientIdToDetermineRatio = mainEntity.ReferenceNutrientId;
                        }
                        else if (constraintType == BestmixFormulaMaterialConstraintType.Absolute)
                        {
                            if (ReferenceEquals(materialConstraintAsHasMaterialConstraint, mainMaterialConstraint)
                                || mainEntity.FormulateAsConcentrate &&
                                entity.IsConcentrate
                               )
                            {
                                // This applies only when the limit comes from the main formula, or
                                // when a concentrate is formulated on it. The ratio is the
                                // accumulated factor for the main formula divided by its own
                                // factor; for example, 0.72 / 0.9 gives 0.8.
                                mainMaterialConstraintRatio *= evaporationFactors[mainTypedId] /
                                                               mainEntity.OptimizationEvaporationFactor;
                            }
                        }
                        else if (constraintType == BestmixFormulaMaterialConstraintType.Amount)
                        {
                            // Amount constraints take the whole accumulated evaporation factor of
                            // the main formula.
                            mainMaterialConstraintRatio *= evaporationFactors[mainTypedId];
                        }
                        else if (constraintType == BestmixFormulaMaterialConstraintType.AbsoluteRecipe)
                        {
                            // Recipe-absolute constraints are divided by this entity's own
                            // evaporation factor.
                            mainMaterialConstraintRatio /= entity.OptimizationEvaporationFactor;
                        }

                        if (nutrientIdToDetermineRatio is not null)
                        {
                            // The analysis is used without a null check, so a dry-matter or
                            // reference constraint relies on an analysis being present at this
                            // point.
                            mainMaterialConstraintRatio /= GetMaterialAnalysisValue(
                                entity, evaporationFactors,
                                analysis!, useSupply, _nutrientsById[nutrientIdToDetermineRatio.Value]);
                        }

                        minAmount = minAmount * mainMaterialConstraintRatio;
                        maxAmount = maxAmount * mainMaterialConstraintRatio;

                        // The ratio is recorded per main formula, entity and material. The key
                        // holds no contract and TryAdd keeps the first entry, so a later contract
                        // column for the same material does not replace it.
                        if (restartLocalMaterialDatas is not null)
                        {
                            restartLocalKey = new RestartLocalMaterialKey(mainTypedId, entityTypedId,
                                materialConstraint.MaterialTypedId);
                            restartLocalData = new RestartLocalMaterialData(mainMaterialConstraintRatio);
                            restartLocalMaterialDatas.TryAdd(restartLocalKey, restartLocalData);
                        }
                    }
                }
                else if (!isZeroConstraint)
                {
                    // When the constraint is not used, only the lower bound can change. A minimum,
                    // or the fixed amount, below -0.000001 opens it to negative infinity;
                    // otherwise both bounds stay null.
                    var minimumRestartAmount = isFixed0
                        ? amount
                        : _hasMaterialMinMaxLowerUpperLimit.ActualMinimum(materialConstraintAsHasMaterialConstraint);

                    if (minimumRestartAmount < -0.000001)
                    {
                        minAmount = double.NegativeInfinity;
                    }
                }

                // Swing constraints apply only where the caller passes them, which recursive calls
                // never do. Even then they apply only to non-pinned, non-relative entries on a
                // percentual formula without evaporation till.
                if (swingMaterialConstraintsByMaterialTypedId is not null
                    && !isZeroConstraint
                    && !relative
                    && entity.IsPercentual
                    && !entity.HasEvaporationTill
                    && UseConstraint(ReThinkConstraintType(ref mainMaterialConstraint, ref amount),
                        amount)
                   )
                {
                    var swingMaterialConstraint =
                        swingMaterialConstraintsByMaterialTypedId.GetValueForKey(
                            materialConstraint.MaterialTypedId);

                    if (swingMaterialConstraint is not null)
                    {
                        // Swing limits are scaled by this entity's evaporation factor and, for an
                        // absolute main composition, by the main formula's total weight. For
                        // example, 5 with a factor of 0.9 and a weight of 1000 gives 4500.
                        var tempMin = swingMaterialConstraint.Minimum * entity.OptimizationEvaporationFactor;
                        var tempMax = swingMaterialConstraint.Maximum * entity.OptimizationEvaporationFactor;

                        if (mainEntity.HasAbsoluteComposition)
                        {
                            tempMin *= mainEntity.TotalWeight;
                            tempMax *= mainEntity.TotalWeight;
                        }

                        // Swing limits are recorded next to the ratio only when ratio data was
                        // created for this entry.
                        if (restartLocalMaterialSwingDatas is not null && restartLocalData is not null)
                        {
                            if (tempMin is not null || tempMax is not null)
                            {
                                restartLocalMaterialSwingDatas.TryAdd(restartLocalKey,
                                    new RestartLocalSwingData(tempMin, tempMax));
                            }
                        }

                        // The swing limits are merged with the limits found so far through the
                        // same helper that produced them.
                        minAmount = _hasMaterialMinMaxLowerUpperLimit.ActualMinimum(minAmount, tempMin);
                        maxAmount = _hasMaterialMinMaxLowerUpperLimit.ActualMaximum(maxAmount, tempMax);

                        // Removing the entry stops a later contract column for the same material
                        // from receiving the swing limits again. Materials not met here stay in
                        // the caller's dictionary.
                        swingMaterialConstraintsByMaterialTypedId.Remove(materialConstraint.MaterialTypedId);
                    }
                }

                // Ids combine the prefix, entity id and material id, plus the contract id for
                // contract columns. With prefix "P_", entity 7, material 42 and contract 3, the id
                // is "P_x_7_42_c3".
                var solverVariableId = prefix +
                                       $"x_{entity.Id}{ingredientAppendix}_{materialConstraint.Id}{(contract is null ? "" : $"_c{contract.Id}")}";

                var solverVariable = AddVariable(subModel,
                    solverVariableId, minAmount, maxAmount);

                // Links the ratio already stored in the shared restart data to the variable just
                // created.
                if (restartLocalData is not null)
                {
                    restartLocalData.SolverVariable = solverVariable;
                }

                // Each column is kept both in this call's list, which is priced and returned, and
                // in the shared sub-model.
                var solverColumn = new SolverColumn(mainEntity,
                    firstLevelEntity.GetTypedId(), mainTypedId, mappedDimensionId,
                    entityTypedId, baseTypedId, topFixedTypedId, topFixedTree, restartAmount,
                    entity.SiteId, entityIdTree, baseIdTree,
                    analysis, useSupply, materialAnalysis?.Evaporate ?? true, hasEvaporationTill, materialConstraint, mainMaterialConstraint,
                    contract,
                    isConcentrate, isZeroConstraint, isFixed0, hasHistoricalPrice, isBlocked, hasTotalOnSub,
                    solverConstraintAsBound,
                    solverVariable, mainMaterialConstraintRatio, evaporationFactors, false,
                    determineMaterialTypedIdGroup);

                solverColumns.Add(solverColumn);

                subModel.Columns.Add(solverColumn);
            }
        }

        // Prices are set only for non-target optimizations, and only for this level's columns.
        // Included levels are appended to the list afterwards and price their own columns in their
        // own calls.
        if (mainEntity.OptimizationType != BestmixFormulaOptimizationType.Target)
        {
            CreateLeastCostObjective(subModel, solverColumns, mainEntity,
                entity, pricesCacheByCustomerSiteAndPriceListId, absolutePrice, setPriceMainLevel, pricesWithCosts,
                mappedDimensionId, overlayPrices, materialDiscounts);
        }

        // A non-fixed sub-level with evaporation till gets one extra slack column. Its objective
        // coefficient is -10, multiplied by the main total weight for an absolute composition, or
        // by 100 when the weight is missing. A weight of 1000 gives -10000.
        if (!isMain && entity.HasEvaporationTill && !isFixed0)
        {
            var solverVariableId = prefix +
                                   $"x_{entity.Id}{ingredientAppendix}_EvapTillSlack";

            const double scale = -10;

            var scaleWithWeight = mainEntity.HasAbsoluteComposition ? mainEntity.TotalWeight ?? 100 : 1.0;

            var objectiveValue = scale * scaleWithWeight;

            var solverVariable = AddVariable(subModel,
                solverVariableId, objectiveValue);

            var solverColumn = new SolverColumn(mainEntity,
                firstLevelEntity.GetTypedId(), mainTypedId, mappedDimensionId,
                entityTypedId, baseTypedId, null, null, 0,
                entity.SiteId, entityIdTree, baseIdTree,
                null, false, false, entity.HasEvaporationTill, null, null, null,
                isConcentrate, false, false, hasHistoricalPrice, false, hasTotalOnSub,
                SolverColumn.eConstraintAsBound.None,
                solverVariable, 1.0, evaporationFactors, true, null);

            solverColumns.Add(solverColumn);
            subModel.Columns.Add(solverColumn);
        }

        // Includes are taken from the unfiltered list, so the overlay filter above does not
        // remove them.
        var recipeMaterialConstraints = entity.MaterialConstraints.Where(x => x.IsInclude);

        // The path handed to includes appends this entity; it becomes their parentEntityIds and
        // the source of their prefix.
        var newEntityTree = $"{parentEntityIds}|{entityTypedId}";

        foreach (var recipeMaterialConstraint in recipeMaterialConstraints)
        {
            var material = mainEntity.GetSelfOrInclude(recipeMaterialConstraint.MaterialTypedId);
            // The share of the top fixed formula is carried down by multiplying it by the
            // include's stored absolute amount. It stays 0 when it arrives as 0, and a missing
            // composition entry makes it 0.
            var amountToHandOver = fixedTotalAmount;

            if (amountToHandOver != 0)
            {
                amountToHandOver *= entity.Composition.GetByDomainKey(recipeMaterialConstraint.DomainKey)
                    ?.AmountAbsolute ?? 0;
            }

            // Includes of the main formula become their own first-level entity; deeper levels keep
            // the one already chosen.
            var newFirstLevelEntity = ReferenceEquals(firstLevelEntity, mainEntity) ? material : firstLevelEntity;

            // The concentrate flag is taken from the include itself only directly below the main
            // formula; deeper down it is inherited. Swing constraints and contracts are not passed
            // on, and relative is set.
            var newSolverColumns = CreateVariables(
                subModel,
                mappedDimensionId,
                mainEntity,
                newFirstLevelEntity,
                topFixedTypedId,
                topFixedTree,
                amountToHandOver,
                newEntityTree,
                material,
                historicalAnalysis,
                useSupply,
                hasHistoricalPrice,
                hasEvaporationTillSub,
                evaporationFactors,
                ReferenceEquals(entity, mainEntity) ? material.IsConcentrate : isConcentrate,
                null,
                pricesCacheByCustomerSiteAndPriceListId,
                analyses,
                entityTypedIds,
                entityIdTree,
                baseIdTree,
                true,
                absolutePrice,
                setPriceMainLevel,
                isBlocked,
                hasTotalOnSub | material.HasTotalOnSub,
                addPrefix,
                dimensionPrefix,
                pricesWithCosts,
                optimizableRecipesThatOccurMultipleTimes,
                allSolverColumnsForIncludedRecipesThatOccurMultipleTimes,
                overlayPrices,
                determineMaterialTypedIdGroup,
                restartLocalMaterialDatas,
                restartLocalMaterialSwingDatas,
                unavailableMaterialsToReport,
                materialDiscounts,
                null);

            // The sub-model error is shared, so a failure anywhere below stops this call too. When
            // no error is set, the result is not null.
            if (subModel.Error is not null)
            {
                return null;
            }

            solverColumns.AddRange(newSolverColumns!);
        }

        // Without a set of recipes allowed to occur more than once, meeting a non-fixed entity
        // that is already in the shared visited list is an error. Entities are recorded only after
        // their includes have been processed.
        if (optimizableRecipesThatOccurMultipleTimes is null && !isFixed0 &&
            entityTypedIds.Any(x => x.EntityTypedId.Equals(entityTypedId)))
        {
            subModel.Error =
                new TokenWithParameters(BestmixToken.ErrMsg_OptimizeMultipleTimesSameRecipe);

            return null;
        }

        // Unlike the trees above, this list is shared by the whole walk and is never copied.
        entityTypedIds.Add((parentEntityIds, entityTypedId, isConcentrate, isBlocked, hasEvaporationTill,
            hasEvaporationTillSub));

        // For a recipe allowed to occur more than once, its columns, including those of its
        // includes, are added to the shared bag. A recipe that produced only one column is not
        // added.
        if (optimizableRecipesThatOccurMultipleTimes is not null &&
            optimizableRecipesThatOccurMultipleTimes.Contains(baseTypedId) &&
            solverColumns.Count > 1)
        {
            allSolverColumnsForIncludedRecipesThatOccurMultipleTimes.Add(
                new SolverColumnsForFormula
                {
                    FormulaTypedId = baseTypedId,
                    SolverColumns = solverColumns
                }
            );
        }

        return solverColumns;
    }

    /// <summary>
    /// The constraint type a pinned amount is read in: the main-level constraint's type when one
    /// overlays the material (on a fixed formula it is carried with its type only), otherwise the
    /// type of the stored amount itself, which is absolute.
    /// </summary>
    private static BestmixFormulaMaterialConstraintType ReThinkConstraintType(ref MainMaterialConstraint? mainMaterialConstraint, ref double amount)
    {
        return mainMaterialConstraint?.ConstraintType ?? BestmixFormulaMaterialConstraintType.Absolute;
    }

    /// <summary>
    /// Every constraint with a type is put on its column, as a bound or as a row.
    /// </summary>
    private static bool UseConstraint(BestmixFormulaMaterialConstraintType constraintType, double amount)
    {
        return constraintType != null;
    }
}
