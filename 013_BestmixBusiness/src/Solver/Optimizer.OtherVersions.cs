// CreateMaterialConstraint as the first commit has it (from Optimizer.CreateMaterialConstraint.cs): built on members that exist nowhere in the tree
// (GetRefDefinition, IsOutput, ObjectForeignId, ObjectForeignName, RawMaterialId); Optimizer.CreateMaterialConstraint.cs holds the version that builds.
// CreateDeclarationPriorityConstraints as the first commit has it (from Optimizer.DeclarationPriorityConstraints.cs): built on labelling members that exist
// nowhere in the tree (LabelingDetailRow.PriorityRows, IsThisAnEqualCompositionsConstraint, TermsForSolver, GetLabel); Optimizer.DeclarationPriorityConstraints.cs
// holds the version that builds.
// GetMaterialAmountsForEntity as the first commit has it (from Optimizer.GetMaterialAmountsForEntity.cs): built on members that exist nowhere in the tree
// (IHasMainConstraint.MainConstraintType, MainConstraintType.FixCalcultatedContentOrKeepMainRatio, DomainModel.Recipe.DomainClassId,
// GetMaterialConstraintId/GetMainMaterialConstraintId); Optimizer.GetMaterialAmountsForEntity.cs holds the version that builds.
// ApplyStepValue as the first commit has it (from Optimizer.CapacityAndStepValue.cs): built on solver-variable members that exist nowhere in
// the tree (BaseConstraintList, SetColumnBounds, NorrorelType, UpperBound.GetValueOrDefaultByNorrorelType); Optimizer.CapacityAndStepValue.cs holds the
// version that builds.
// CreateExternalMaterialSumConstraints as the first commit has it (from Optimizer.ExternalMaterials.cs): built on members that
// exist nowhere in the tree (IIsVariant, ApplyRootConstraint, IperBlob.RatioTerms, ExternalConstraint.HardSoft/RelaxValue/IsVariant,
// BestmixExternalConstraintProperty, a CreateMaterialsRestriction overload with fixed denominators); Optimizer.ExternalMaterials.cs
// holds the version that builds.
// CreateVariables of Optimizer as the first commit has it, kept here unchanged from Optimizer.CreateVariables.cs: its
// material-constraint filter keeps a constraint when MaterialConstraintOverlayFilter.ShouldOverlay allows it or when
// UseMixtureTypes(constraintType, mainEntity.OnlyOptimizeOnMixtureTypes, entityTypedId) allows its type; it reports the
// constraints left out whose machinery type cannot be optimised or used for supply (_machineryTypeService.CanOptimize/
// CanUseForSupplyOptimization, Material.MachineryType); and it takes the included formulas from the constraints
// UseMixtureTypes allows. Optimizer.CreateVariables.cs builds the overlay filter (MaterialConstraintOverlayFilter.cs, with
// the main constraint looked up under its own key, as the column loop does); nothing in the tree holds a machinery type, an
// only-optimise-on-mixture-types setting or a set of mixture constraint types, and the include walk cannot rest on a filter
// by constraint type (ingredients and includes share the constraint types and GetSelfOrInclude throws for an ingredient), so
// it reports the unused constraints and walks the includes (IsInclude).
// This file is left out of the build.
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
    /// Builds the solver columns (variables) for one formula level and, by calling itself for each
    /// include, for every level below it. Each kept ingredient or lot constraint gets one column,
    /// plus one more per contract that has its own analysis. The columns are added to
    /// subModel.Columns and returned together with all descendant columns. It returns null as soon
    /// as subModel.Error is set, and callers must stop on null. evaporationFactors, entityIdTree
    /// and baseIdTree are copied before being changed, so sibling includes each start from the
    /// parent's state. entityTypedIds is shared across the whole walk.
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
        // Declared at method level but reset to null for every analysis/contract pair, so a main
        // constraint found for one material never leaks into the next column.
        var mainMaterialConstraint = default(MainMaterialConstraint?);
        // Reset to 0 for each column and passed by ref to ReThinkConstraintType, which may change
        // it before it becomes a bound.
        var amount = default(double);

        // isMain separates the top formula from included levels: main levels never inherit an
        // entity analysis here and never look up main constraints below.
        var isMain = mainEntity.IsMain(entity);

        // An analysis already chosen by an ancestor is passed down unchanged, so only the first
        // non-main level that uses historical or manual analysis sets it for its whole subtree.
        if (historicalAnalysis is null && !isMain)
        {
            if (entity.UseAnalysisOptionName == BestmixProductMasterUseOption.Historical.Name
                || entity.AllowManualAnalysis)
            {
                historicalAnalysis = entity.Analysis;
                // useSupply follows AllowManualAnalysis, so a level that is only on the historical
                // option sets it to false for itself and its descendants.
                useSupply = entity.AllowManualAnalysis;
            }
        }

        // The historical-price flag only turns on as the walk goes deeper; once an ancestor has
        // it, every descendant column carries it.
        hasHistoricalPrice |= entity.HasHistoricalPrice;

        if (!isMain)
        {
            // Only included levels add to hasEvaporationTillSub, so a main formula's own
            // evaporation-till shows up only in hasEvaporationTill and not in the main-constraint
            // checks below.
            hasEvaporationTillSub |= entity.HasEvaporationTill;
        }

        // hasEvaporationTill is true if this level or any level between it and the main has
        // evaporation-till.
        var hasEvaporationTill = hasEvaporationTillSub || entity.HasEvaporationTill;

        var mainTypedId = mainEntity.GetTypedId();
        var entityTypedId = entity.GetTypedId();
        // A cloned formula keys its base id on the formula it was cloned from, in the same domain
        // type, so clones of one recipe share baseTypedId.
        var baseTypedId = entity.CloneFromId == 0
            ? entityTypedId
            : NorrorelTypedId.Create(entityTypedId.DomainTypeName, entity.CloneFromId);

        // Each formula on the path gets its own entry the first time it is reached. On every later
        // level, all existing entries are multiplied by that level's
        // OptimizationEvaporationFactor, so an ancestor's entry becomes the product of the factors
        // of the levels below it. For example, an ancestor entry of 1.0 becomes 0.9 under a child
        // with factor 0.9 and 0.72 under a grandchild with factor 0.8.
        if (!evaporationFactors.ContainsKey(entityTypedId))
        {
            // The dictionary is copied before it is changed, so the caller's and the siblings'
            // dictionaries keep their own products.
            evaporationFactors = new Dictionary<NorrorelTypedId, double>(evaporationFactors);

            var evaporationFactor = entity.OptimizationEvaporationFactor;
            evaporationFactors.Add(entityTypedId, evaporationFactor);

            evaporationFactors.Keys.ToList().ForEach(x =>
                {
                    evaporationFactors[x] *= evaporationFactor;
                }
            );
        }

        // Both trees are copied before the current level is appended, for the same reason as
        // evaporationFactors. Each column keeps the path that leads to its own level.
        entityIdTree = new List<Tuple<string?, NorrorelTypedId>>(entityIdTree);
        entityIdTree.Add(new Tuple<string?, NorrorelTypedId>(parentEntityIds, entityTypedId));

        baseIdTree = new List<Tuple<string?, NorrorelTypedId>>(baseIdTree);
        baseIdTree.Add(new Tuple<string?, NorrorelTypedId>(parentEntityIds, baseTypedId));

        var solverColumns = new List<SolverColumn>();

        var hasAbsoluteComposition = entity.HasAbsoluteComposition || entity.HasEvaporationTill;

        // Blocking is inherited: once a level is blocked, every level below it counts as blocked
        // when deciding whether it is fixed.
        isBlocked |= IsBlocked(entity);
        var isFixed0 = IsFixed(OptimizationOn(mainEntity), isConcentrate, mainEntity, entity, isBlocked);

        var ingredientAppendix = hasAbsoluteComposition
            ? ""
            : "";
        var prefix = dimensionPrefix;

        // For a parent path such as "|Recipe:12|Recipe:34", the replacements give "_RC_12_RC_34".
        // The slice drops the leading underscore, so "RC_12_RC_34_" is appended to the dimension
        // prefix. This keeps variable names apart when one recipe appears under different parents.
        if (addPrefix && !string.IsNullOrWhiteSpace(parentEntityIds))
        {
            prefix = prefix + parentEntityIds.Replace("|Recipe:", "_RC_").Replace("|Ration:", "_RA_")
                .Replace("|Product:", "_PR_")[1..] + "_";
        }

        // The first fixed level on the path becomes the top fixed formula for its whole subtree.
        // Its total is set to 1, so included amounts below are scaled from that level.
        if (topFixedTypedId is null && isFixed0)
        {
            topFixedTypedId = baseTypedId;
            topFixedTree = $"{prefix}RC_{baseTypedId.Id}";
            fixedTotalAmount = 1;
        }

        // A constraint is kept when the main formula has main constraints and the overlay filter
        // allows it, or when UseMixtureTypes allows its type. The main constraint is looked up
        // under the material constraint's own domain key. When MainMaterialConstraints is null,
        // only the mixture-type test decides.
        var materialConstraints = entity.MaterialConstraints
            .Where(x => (mainEntity.MainMaterialConstraints is not null &&
                         MaterialConstraintOverlayFilter.ShouldOverlay(
                             x,
                             mainEntity.MainMaterialConstraints.GetByDomainKey(x.DomainKey))) ||
                        UseMixtureTypes(x.ConstraintType, mainEntity.OnlyOptimizeOnMixtureTypes, entity.GetTypedId())
            )
            .ToList();

        // Unavailable materials are reported only when a queue was given and the switch for this
        // kind of formula is on: a ration at main level, a recipe inside a ration or under a
        // non-ration main, or a production order.
        if (unavailableMaterialsToReport is not null)
        {
            if (_rationReportUnavailableMaterials && isMain && mainTypedId.IsRation() ||
                _recipeReportUnavailableMaterials && !isMain && mainTypedId.IsRation() && entityTypedId.IsRecipe() ||
                _recipeReportUnavailableMaterials && !mainTypedId.IsRation() && entityTypedId.IsRecipe() ||
                _productionOrderReportUnavailableMaterials && entityTypedId.IsProductionOrder())
            {
                // Only constraints dropped by the filter above are reported, and only if they are
                // not in use or their material's machinery type cannot be optimised or used for
                // supply. A dropped constraint that is in use and has a usable machinery type
                // produces no message.
                foreach (var materialConstraint in entity.MaterialConstraints.Except(materialConstraints)
                             .Where(x => !x.Use
                                         || !_machineryTypeService.CanOptimize(x.Material.MachineryType)
                                         || !_machineryTypeService.CanUseForSupplyOptimization(
                                             x.Material.MachineryType)
                             )
                        )
                {
                    // A constraint that is in use gets the message for materials with minimum
                    // constraints. One that is not in use gets the message for materials without
                    // use. Both messages carry the material code and description.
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

        // Filtered only after reporting, so include constraints can still be reported. From here
        // on only ingredients and lots get columns; includes are handled by the recursive walk
        // further down.
        materialConstraints = materialConstraints
            .Where(x => x.IsIngredient || x.IsLot)
            .ToList();

        // When an analysis was inherited, it replaces all per-material analyses, so they are not
        // looked up at all.
        var materialAnalyses = historicalAnalysis is null
            ? GetMaterialAnalyses(entity, analyses, materialConstraints)
            : null;

        foreach (var materialConstraint in materialConstraints)
        {
            // With no material analysis and no inherited analysis, analysis stays null. Only the
            // dry-matter or reference-nutrient ratio below dereferences it.
            var materialAnalysis = materialAnalyses?.GetValueForKey(materialConstraint.MaterialTypedId);
            var analysis = historicalAnalysis ?? materialAnalysis?.Analysis;
            // The first entry is always the material without a contract. Contracts with their own
            // analysis are appended, and each entry becomes its own column with its own variable.
            var analysisAndContract =
                new List<(AnalysisValueCollection? Analysis, Contract? Contract)>{(analysis, null)};

            var contracts = default(List<Contract>?);

            // Contracts are looked up by the constraint's Id and only for ingredients. Lots and
            // other constraints keep contracts null.
            if (materialConstraint.IsIngredient && contractsByIngredientId.IsNotNullOrEmpty())
            {
                contracts = contractsByIngredientId.GetValueForKey(materialConstraint.Id);

                if (contracts.IsNotNullOrEmpty())
                {
                    // contracts is replaced by the filtered list, so the enzyme check below only
                    // counts contracts that have their own analysis.
                    contracts = contracts.Where(x => x.HasOwnAnalysis).ToList();

                    analysisAndContract.AddRange(contracts.Select(x => (x.Analysis, x)));
                }
            }

            // An enzyme with such contracts stops the whole build: the error is set on the
            // sub-model and null goes up through every recursive caller.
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

                // The main constraint is looked up again for each contract column, so every column
                // of one material sees the same main constraint.
                mainMaterialConstraint = null;

                var mainMaterialConstraintRatio = 1.0;
                var isZeroConstraint = false;

                analysis = analysisToUse;

                // Main constraints are only looked up on included levels. The key is built from a
                // temporary MainMaterialConstraint of material type, constraint id, concentrate
                // flag and this formula's type and id, so a main constraint applies to one
                // material in one specific formula.
                if (!isMain && mainEntity.MainMaterialConstraints.Any())
                {
                    mainMaterialConstraint = mainEntity.MainMaterialConstraints.GetByDomainKey(
                        new MainMaterialConstraint(materialConstraint.MaterialTypeName, materialConstraint.Id,
                            materialConstraint.IsConcentrate, entity.GetTypedId().DomainTypeName,
                            entity.Id).DomainKey);

                    // On a fixed level the found main constraint is replaced by a new object. The
                    // initializer carries over only the identifying values and the constraint
                    // type, so settings such as its bounds are not copied by this initializer.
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

                // The constraint in force is the main constraint when one was found and the
                // formula's own constraint otherwise. Its type and limits drive the bounds below.
                var materialConstraintAsHasMaterialConstraint =
                    (IHasMaterialConstraint?)mainMaterialConstraint ?? materialConstraint;

                amount = 0.0;

                // On a fixed level the variable is tied to the current composition amount. At main
                // level it is always a zero constraint, which pins the variable. Below main it is
                // pinned only when the amount is within _tol of zero, and then it is forced to
                // exactly 0.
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

                // For non-fixed levels amount is 0, so restartAmount is 0. For a fixed level with
                // fixedTotalAmount 0.4 and an amount of 0.25, restartAmount is 0.1.
                var restartAmount = fixedTotalAmount * amount;

                var restartLocalKey = default(RestartLocalMaterialKey);
                var restartLocalData = default(RestartLocalMaterialData?);

                // A zero constraint lets ReThinkConstraintType choose the type. It can also
                // replace mainMaterialConstraint and amount through ref. Otherwise the type of the
                // constraint in force is used.
                var constraintType = isZeroConstraint
                    ? ReThinkConstraintType(ref mainMaterialConstraint, ref amount)
                    : materialConstraintAsHasMaterialConstraint.ConstraintType;

                // When the type is used, a zero constraint pins min and max to amount and is
                // marked LowerUpper. Any other constraint takes its actual limits, scaled by the
                // ratio below, and is marked Bound.
                if (UseConstraint(constraintType, amount))
                {
                    solverConstraintAsBound = isZeroConstraint
                        ? SolverColumn.eConstraintAsBound.LowerUpper
                        : SolverColumn.eConstraintAsBound.Bound;

                    if (isZeroConstraint)
                    {
                        maxAmount = minAmount = amount;
                    }
                    else
                    {
                        minAmount = _hasMaterialMinMaxLowerUpperLimit.ActualMinimum(
                            materialConstraintAsHasMaterialConstraint);
                        maxAmount =
                            _hasMaterialMinMaxLowerUpperLimit.ActualMaximum(
                                materialConstraintAsHasMaterialConstraint);

                        // A main constraint that sets a limit cannot be combined with an
                        // evaporation-till level between it and the main formula, so the build
                        // stops with an error.
                        if ((maxAmount.HasValue || minAmount.HasValue) && mainMaterialConstraint is not null &&
                            hasEvaporationTillSub)
                        {
                            subModel.Error =
                                new TokenWithParameters(BestmixToken.ErrMsg_OptimizeMainConstraintAndEvaporationTill);

                            return null;
                        }

                        // mainMaterialConstraintRatio converts the constraint's limits into the
                        // unit of this level's variable. It starts at 1.0 and is changed once,
                        // according to the constraint type.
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
                            // For Absolute, the ratio is only rescaled when the limit comes from
                            // the main constraint, or when a concentrate is formulated on a
                            // concentrate level. For example, an accumulated main factor of 0.72
                            // and a main OptimizationEvaporationFactor of 0.9 give a ratio of 0.8.
                            if (ReferenceEquals(materialConstraintAsHasMaterialConstraint, mainMaterialConstraint)
                                || mainEntity.FormulateAsConcentrate &&
                                entity.IsConcentrate
                               )
                            {
                                mainMaterialConstraintRatio *= evaporationFactors[mainTypedId] /
                                                               mainEntity.OptimizationEvaporationFactor;
                            }
                        }
                        else if (constraintType == BestmixFormulaMaterialConstraintType.Amount)
                        {
                            // Amount limits are multiplied by the main formula's accumulated
                            // evaporation factor, for example 0.72 for the factors 0.9 and 0.8.
                            mainMaterialConstraintRatio *= evaporationFactors[mainTypedId];
                        }
                        else if (constraintType == BestmixFormulaMaterialConstraintType.AbsoluteRecipe)
                        {
                            // AbsoluteRecipe limits are divided by this level's own factor. A
                            // factor of 0.8 gives a ratio of 1.25.
                            mainMaterialConstraintRatio /= entity.OptimizationEvaporationFactor;
                        }

                        if (nutrientIdToDetermineRatio is not null)
                        {
                            // For dry-matter and reference-nutrient limits, the ratio is divided
                            // by the material's value for that nutrient, so a value of 0.5 doubles
                            // the limits. The analysis must be non-null here. A missing reference
                            // nutrient id on the main formula makes the .Value access throw.
                            mainMaterialConstraintRatio /= GetMaterialAnalysisValue(
                                entity, evaporationFactors,
                                analysis!, useSupply, _nutrientsById[nutrientIdToDetermineRatio.Value]);
                        }

                        // Nullable arithmetic keeps a missing limit null, so a constraint with
                        // only a minimum still produces an open maximum.
                        minAmount = minAmount * mainMaterialConstraintRatio;
                        maxAmount = maxAmount * mainMaterialConstraintRatio;

                        // The ratio is stored so that a later restart of an infeasible run can
                        // rescale the limits. TryAdd keeps the first entry for a key, and all
                        // contract columns of one material share the same key.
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
                    // With no constraint in force, the minimum comes from the fixed amount or from
                    // the constraint's own minimum. Only a value below -0.000001 opens the lower
                    // bound to negative infinity; otherwise minAmount stays null.
                    var minimumRestartAmount = isFixed0
                        ? amount
                        : _hasMaterialMinMaxLowerUpperLimit.ActualMinimum(materialConstraintAsHasMaterialConstraint);

                    if (minimumRestartAmount < -0.000001)
                    {
                        minAmount = double.NegativeInfinity;
                    }
                }

                // Swing limits are applied only on absolute, percentual, non-zero levels without
                // evaporation-till, and only when the re-thought constraint type is used. That
                // call can also change mainMaterialConstraint and amount through ref before they
                // reach the column.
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
                        // Swing limits are scaled by this level's factor, and also by the main
                        // total weight when the main composition is absolute. A minimum of 2 with
                        // factor 0.9 and weight 1000 becomes 1800.
                        var tempMin = swingMaterialConstraint.Minimum * entity.OptimizationEvaporationFactor;
                        var tempMax = swingMaterialConstraint.Maximum * entity.OptimizationEvaporationFactor;

                        if (mainEntity.HasAbsoluteComposition)
                        {
                            tempMin *= mainEntity.TotalWeight;
                            tempMax *= mainEntity.TotalWeight;
                        }

                        // Swing restart data is only recorded when restart data for the constraint
                        // itself was created above, that is, when the bound came from a used
                        // constraint.
                        if (restartLocalMaterialSwingDatas is not null && restartLocalData is not null)
                        {
                            if (tempMin is not null || tempMax is not null)
                            {
                                restartLocalMaterialSwingDatas.TryAdd(restartLocalKey,
                                    new RestartLocalSwingData(tempMin, tempMax));
                            }
                        }

                        // The swing limits are merged with the constraint limits through the limit
                        // helper, and the result becomes the variable's bounds.
                        minAmount = _hasMaterialMinMaxLowerUpperLimit.ActualMinimum(minAmount, tempMin);
                        maxAmount = _hasMaterialMinMaxLowerUpperLimit.ActualMaximum(maxAmount, tempMax);

                        // Removing the entry from the caller's dictionary means each swing
                        // constraint is applied to one column only. Recursive calls pass null, so
                        // swing limits never reach included levels.
                        swingMaterialConstraintsByMaterialTypedId.Remove(materialConstraint.MaterialTypedId);
                    }
                }

                // ingredientAppendix is an empty string in both cases. With the prefix "RC_12_",
                // entity 34, constraint 56 and contract 7, the id is "RC_12_x_34_56_c7"; without a
                // contract it is "RC_12_x_34_56".
                var solverVariableId = prefix +
                                       $"x_{entity.Id}{ingredientAppendix}_{materialConstraint.Id}{(contract is null ? "" : $"_c{contract.Id}")}";

                var solverVariable = AddVariable(subModel,
                    solverVariableId, minAmount, maxAmount);

                // The restart data gets the variable afterwards, because the variable only exists
                // once its bounds are known.
                if (restartLocalData is not null)
                {
                    restartLocalData.SolverVariable = solverVariable;
                }

                // The column takes the whole path context (main, first level, top fixed, trees,
                // ratio, evaporation factors) that later constraint and objective builders read.
                // The false marks a material column, as opposed to the slack column below.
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

                // Each column is added both to this call's result and to the sub-model, so the
                // sub-model holds columns from every level while the return value holds this
                // level's subtree.
                subModel.Columns.Add(solverColumn);
            }
        }

        // The least-cost objective is built before the recursion, so it only sees this level's own
        // columns. Each included level builds its own objective terms in its own call.
        if (mainEntity.OptimizationType != BestmixFormulaOptimizationType.Target)
        {
            CreateLeastCostObjective(subModel, solverColumns, mainEntity,
                entity, pricesCacheByCustomerSiteAndPriceListId, absolutePrice, setPriceMainLevel, pricesWithCosts,
                mappedDimensionId, overlayPrices, materialDiscounts);
        }

        // A non-fixed included level with evaporation-till gets a slack column with a negative
        // objective coefficient. That is -10, or -10 times the main total weight when the main
        // composition is absolute, with 100 used when the weight is null. A weight of 500 gives
        // -5000.
        if (!isMain && entity.HasEvaporationTill && !isFixed0)
        {
            var solverVariableId = prefix +
                                   $"x_{entity.Id}{ingredientAppendix}_EvapTillSlack";

            const double scale = -10;

            var scaleWithWeight = mainEntity.HasAbsoluteComposition ? mainEntity.TotalWeight ?? 100 : 1.0;

            var objectiveValue = scale * scaleWithWeight;

            var solverVariable = AddVariable(subModel,
                solverVariableId, objectiveValue);

            // The slack column has no material constraint, analysis, contract or top-fixed data,
            // and it passes true where material columns pass false.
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

        // Includes are walked over every constraint whose type UseMixtureTypes allows, whether or
        // not the overlay filter kept it or Use is set.
        var recipeMaterialConstraints = entity.MaterialConstraints.Where(x => UseMixtureTypes(
            x.ConstraintType, mainEntity.OnlyOptimizeOnMixtureTypes,
            entity.GetTypedId()));

        // The child's parent path adds this formula's typed id. The child builds its variable-name
        // prefix from this path.
        var newEntityTree = $"{parentEntityIds}|{entityTypedId}";

        foreach (var recipeMaterialConstraint in recipeMaterialConstraints)
        {
            // GetSelfOrInclude resolves the include's material to the formula that the walk
            // continues into.
            var material = mainEntity.GetSelfOrInclude(recipeMaterialConstraint.MaterialTypedId);
            // The fixed total is passed on, scaled by this include's absolute composition amount.
            // With 1 at the top fixed level and 0.3 for the include, the child gets 0.3, and a
            // grandchild at 0.5 gets 0.15. A total of 0, or a missing composition entry, passes 0.
            var amountToHandOver = fixedTotalAmount;

            if (amountToHandOver != 0)
            {
                amountToHandOver *= entity.Composition.GetByDomainKey(recipeMaterialConstraint.DomainKey)
                    ?.AmountAbsolute ?? 0;
            }

            // Below the main formula, firstLevelEntity is the include directly under main. Every
            // deeper level keeps that same first-level formula.
            var newFirstLevelEntity = ReferenceEquals(firstLevelEntity, mainEntity) ? material : firstLevelEntity;

            // The recursive call passes relative as true and null for swing constraints and
            // contracts, so only the calling level applies those. The concentrate flag is taken
            // from the include only when the include sits directly under main.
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

            // The child returns null only after setting subModel.Error, so the error is passed up
            // before its columns are used.
            if (subModel.Error is not null)
            {
                return null;
            }

            // Descendant columns are appended to this level's list, so the returned list covers
            // the whole subtree.
            solverColumns.AddRange(newSolverColumns!);
        }

        // This check runs after the children, and the level is recorded only after it. Without a
        // set of recipes allowed to occur several times, a non-fixed formula that was already
        // recorded elsewhere in the tree stops the build with an error.
        if (optimizableRecipesThatOccurMultipleTimes is null && !isFixed0 &&
            entityTypedIds.Any(x => x.EntityTypedId.Equals(entityTypedId)))
        {
            subModel.Error =
                new TokenWithParameters(BestmixToken.ErrMsg_OptimizeMultipleTimesSameRecipe);

            return null;
        }

        // Every visited level is recorded here in the shared list. That record serves both the
        // duplicate check and later per-level steps.
        entityTypedIds.Add((parentEntityIds, entityTypedId, isConcentrate, isBlocked, hasEvaporationTill,
            hasEvaporationTillSub));

        // For a recipe allowed to occur several times, its subtree's columns are collected under
        // its base id, but only when the subtree has more than one column.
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
    /// Adds the sum restrictions for this formula's external material constraints that carry a
    /// restriction. On the main formula, the matching swing limits are merged in. Swing limits
    /// without a matching formula constraint then get a restriction of their own. Only constraints
    /// whose external definition is of the Sum subtype produce anything.
    /// </summary>
    private void CreateExternalMaterialSumConstraints(SolverSubModel subModel, List<SolverColumn> solverColumns, ICanOptimize mainEntity, ICanOptimize entity,
        bool applySwingConstraints, SwingDeviations swingDeviations, int? mappedDimensionId, string prefix, bool relative,
        SubOptimal subOptimal, Dictionary<NorrorelTypedId, HashSet<(RelaxType, string)>> dontRelaxByFormulaTypedId)
    {
        // Restrictions here can be relaxed only when dealer selection is among the sub-optimal
        // options; otherwise they are not relaxed.
        var relaxType = subOptimal.Contains(SubOptimal.DealerSelection) ? RelaxType.SubModel0 : RelaxType.NoRelax;
        var externalConstraints = entity.ExternalMaterialConstraints.Where(_hasMinMaxLowerUpperLimit.HasRestriction).ToList();

        // Swing limits apply only to the main formula and only when swing constraints are
        // requested. Entries with ratio terms are left out. The dictionary is keyed by external
        // constraint id, so two swing entries with the same id make ToDictionary throw.
        var swingExternalMaterialConstraintByExternalConstraintId = entity == mainEntity && applySwingConstraints ? entity.SwingConstraints?.ExternalMaterialConstraints
            ?.Where(x => x.IperBlob.RatioTerms == null)?.ToDictionary(x => x.ExternalConstraintId) : null;

        // Absolute swing limits only count for absolute, percentual formulas without
        // evaporation-till. The same flag chooses the type given to leftover swing restrictions.
        var isAmountAbsolute = !relative && entity.IsPercentual && !entity.HasEvaporationTill;

        foreach (var constraint in externalConstraints)
        {
            var externalConstraint = _externalConstraintsById[constraint.Id];

            if (externalConstraint.DomainSubTypeName == nameof(BestmixExternalMaterialConstraintType.Sum))
            {
                var filterredSolverColumns = solverColumns;

                // A concentrate constraint only sums the concentrate columns. The rest of the
                // restriction still receives the full column list.
                if (constraint.IsAmountConcentrate)
                {
                    filterredSolverColumns = filterredSolverColumns.Where(x => x.IsConcentrate).ToList();
                }

                double? swingMinimum = null;
                double? swingMaximum = null;

                // Swing limits are matched only for AmountMain constraints, or for Absolute
                // constraints when the formula counts amounts absolutely.
                if (swingExternalMaterialConstraintByExternalConstraintId != null &&
                    (constraint.ConstraintTypeName == nameof(BestmixFormulaExtraMaterialConstraintType.AmountMain) ||
                     (constraint.ConstraintTypeName == nameof(BestmixFormulaExtraMaterialConstraintType.Absolute) && isAmountAbsolute)))
                {
                    var swingExternalMaterialConstraint = swingExternalMaterialConstraintByExternalConstraintId.GetValueForKey(constraint.Id);

                    if (swingExternalMaterialConstraint != null)
                    {
                        swingMinimum = swingExternalMaterialConstraint.Minimum;
                        swingMaximum = swingExternalMaterialConstraint.Maximum;
                        // A matched swing entry is removed, so the loop below only creates
                        // restrictions for swing limits that no formula constraint picked up.
                        swingExternalMaterialConstraintByExternalConstraintId.Remove(swingExternalMaterialConstraint.ExternalConstraintId);
                    }
                }

                // Processing external constraints as defined
                CreateSumConstraint(externalConstraint, constraint, filterredSolverColumns, swingMinimum, swingMaximum);
            }
        }

        // The dictionary is copied with ToList because entries are removed while it is walked.
        // Each leftover Sum entry becomes a new constraint that has only its id and a type chosen
        // by isAmountAbsolute.
        if (swingExternalMaterialConstraintByExternalConstraintId != null)
        {
            foreach (var item in swingExternalMaterialConstraintByExternalConstraintId.ToList())
            {
                var externalConstraint = _externalConstraintsById[item.Key];

                if (externalConstraint.DomainSubTypeName == nameof(BestmixExternalMaterialConstraintType.Sum))
                {
                    var externalMaterialConstraint = new ExternalMaterialConstraint()
                    {
                        Id = item.Key,
                        ConstraintTypeName = isAmountAbsolute ? nameof(BestmixFormulaExtraMaterialConstraintType.Absolute) : nameof(BestmixFormulaExtraMaterialConstraintType.AmountMain)
                    };

                    CreateSumConstraint(externalConstraint, externalMaterialConstraint, solverColumns, item.Value.Minimum, item.Value.Maximum, isSwingConstraint: true);
                    swingExternalMaterialConstraintByExternalConstraintId.Remove(item.Key);
                }
            }
        }

        void CreateSumConstraint(ExternalConstraint externalConstraint, ExternalMaterialConstraint externalMaterialConstraint, List<SolverColumn> filterredSolverColumns, double? swingMinimum, double? swingMaximum, bool isSwingConstraint = false)
        {
            double? minimumValue = entity is IIsVariant ? externalMaterialConstraint.Minimum ?? 0 : null;
            double? maximumValue = entity is IIsVariant ? externalMaterialConstraint.Maximum ?? double.MaxValue : null;

            if (swingMinimum != null || swingMaximum != null)
            {
                if (swingMinimum != null && (!minimumValue.HasValue || swingMinimum > minimumValue))
                {
                    minimumValue = swingMinimum;
                }

                if (swingMaximum != null && (!maximumValue.HasValue || swingMaximum < maximumValue))
                {
                    maximumValue = swingMaximum;
                }
            }
            else if (externalConstraint.IsVariant && !ApplyRootConstraint(externalMaterialConstraint))
            {
                // A variant external constraint without swing limits is left out unless
                // ApplyRootConstraint allows it.
                return;
            }

            // The name combines the formula id, constraint type name and id. Missing bounds fall
            // back across the limits: with only a LowerLimit of 3 set, both minimum and maximum
            // become 3. Non-percentual formulas use a fixed denominator of 1, concentrate
            // constraints on percentual formulas use the concentrate total, and other cases pass
            // null. Swing-only restrictions carry no hard/soft or relax value.
            this.CreateMaterialsRestriction(subModel, solverColumns, filterredSolverColumns, mainEntity, entity, mappedDimensionId, FilterSolverColumnsOnGroup,
                relative,
                relaxType,
                dontRelaxByFormulaTypedId,
                true,
                externalMaterialConstraint,
                isSwingConstraint ? null : externalConstraint.HardSoft?.Value(BestmixDomainType.ExternalConstraint, BestmixExternalConstraintProperty.HardSoftValue),
                isSwingConstraint ? null : externalConstraint.RelaxValue?.Value(BestmixDomainType.ExternalConstraint, BestmixExternalConstraintProperty.RelaxValue),
                $"RC{entity.Id}ExternalSum{externalMaterialConstraint.ConstraintTypeName}{externalMaterialConstraint.Id}",
                variantEntity: externalConstraint.IsVariant,
                externalMaterialConstraint.IsAmountConcentrate ? null : externalConstraint.GetMaterialTypedIds(),
                resolveNumeratorFactor: ResolveExternalMaterialConstraintFactorNumeratorWithInvEvaporationFactorLowerLevels,
                resolveNumeratorNutrientFactor: ResolveExternalMaterialConstraintWithNutrientFactorNumerator,
                fixedDenominator: !entity.IsPercentual ? 1 : externalMaterialConstraint.IsAmountConcentrate ? ResolveFactorConcentrateTotal(solverColumns) : null, //needed when getting just the lot sum brings more than 100%, when percentualEntity-    
                resolveDenominatorFactor: ResolveExternalMaterialConstraintFactorDenominatorWithInvEvaporationFactorLowerLevels,
                resolveDenominatorNutrientFactor: ResolveExternalMaterialConstraintWithNutrientFactorDenominator,
                externalMaterialConstraint.Minimum ?? externalMaterialConstraint.LowerLimit ?? externalMaterialConstraint.UpperLimit,
                externalMaterialConstraint.Maximum ?? externalMaterialConstraint.UpperLimit ?? externalMaterialConstraint.LowerLimit,
                nullValue: false);
        }
    }

    /// <summary>
    ///   This function was refactorized 
    ///   to mimic capacity (Es decir Paso igual a capacidad pero forzado).
    ///   Forzados por el negocio: Premios, costo de adicion de premix, reservas de premix, etc...
    /// </summary>
    public void ApplyStepValue(SolverModel model, SolverSubModel subModel, ICanOptimize mainEntity, ICanOptimize entity,
        int? mappedDimensionId,
        List<SolverColumn> solverColumns, List<SolverColumn> stepValueSolverColumns, 
        double stepValue, string name, string prefix, bool relative, string? domainKeyConstraint = null, Func<string>? getConstraintDetailInfo = null, 
        Dictionary<NorrorelTypedId, HashSet<(RelaxType, string)>>? dontRelaxByFormulaTypedId = null)
    {
        // A step value of 0 leaves the model unchanged.
        if (stepValue != 0D)
        {
            // Step values cannot be combined with optimising the minimum price per reference
            // nutrient, so only the error is set and nothing is added.
            if (model.OptimizeMinPricePerRefNutr)
                subModel.Error = new TokenWithParameters(BestmixToken.ErrMsg_OptimizeMinPerRefNutrAndRoundingFactor);
            else
            {
            // One step variable per formula and step name, with a lower bound of 0. The constraint
            // added below ties the formula's amounts to multiples of the step.
            var integer = AddVariable(subModel, $"{prefix}RC{entity.Id}{name}_Step_int", 0, null, null, true);

                SolverTerm? term = null;
                // For relative, evaporation-till or non-percentual main formulas, the step
                // variable is added into each column's own term with that column's coefficient for
                // this formula. term stays null in that case.
                if (entity.HasEvaporationTill || relative || !mainEntity.IsPercentual)
                { 
                        solverColumns
                            .Where(solverColumn =>
                                solverColumn.Terms.ContainsKey(
                                    entity.GetTypedId())) // Both clone on solverF has the same Typedid
                            .ForEach(solverColumn => solverColumn.SolverVariable.Term += solverColumn.Terms[entity.GetTypedId()] * integer);
                }
                else // To increase capacity by 5 percent in the internal the step value is 1+0.05
                {
                    // For percentual formulas, the step is first turned into an absolute amount. A
                    // step of 0.05 becomes 50 under a total weight of 1000, or 0.05 times the
                    // evaporation factor otherwise, and the term is minus that value times the
                    // step variable.
                    if (mainEntity.IsPercentual && mainEntity.HasAbsoluteComposition)
                    {
                        // If the formula is percentual multiply by total weight
                        stepValue *= entity.TotalWeight!
                            .Value;
                    }
                    else
                    {
                        stepValue *= entity.OptimizationEvaporationFactor;
                    } // this must run in explicit step values because 1 your formulas increases by 5.3 you have to count this 0.3 evaporation factor and add it as absolute value kg2tons.
                    term = -stepValue * integer;
                }
                // The step columns get a lower bound of double.MinValue when they are in any base
                // constraint. Otherwise the bound is the negative of the model's upper bound for
                // the variable's type, or of double.MaxValue when the type is not set.
                stepValueSolverColumns.ForEach(solverColumn =>
                    // ReSharper disable once PossiblyImpureMethodCallOnReadonlyVariable
                    solverColumn.SolverVariable.SetColumnBounds(  // We dont know wiwh will bee the bound when "negative" "stepValueColumns" has more than 1 element, for that the lowerbound must be MinValue
                        solverColumn.BaseConstraintList.Any()
                        ? double.MinValue 
                        : 0 - (!solverColumn.SolverVariable.NorrorelType.HasValue
                            ? double.MaxValue // here is when the "demedant" is dependant, example:  "Dependant formula" if demedant formula has no upper bound, it should have "no upper bound", so the the component lower bound should be 0 and upper bound should be MaxValue
                            : model.UpperBound.GetValueOrDefaultByNorrorelType(solverColumn.SolverVariable.NorrorelType
                                .Value))));

                // The step constraint may be relaxed only when the sub-model asks to relax step
                // constraints after finding no solution.
                var relax = subModel.SubOptimal.Contains(SubOptimal.RelaxStepColumnConstraintIfNoSolutionFound)
                    ? RelaxType.RelaxImmutable_If_NoSolutionFound_Or_Target_Cost_LT_InputAdvanced
                    : RelaxType.No;

                // The constraint takes its name from the prefix and the step variable's name, and
                // receives the two zeros, the scaled step value and the term built above.
                AddConstraintToModel<WithConstraint>(subModel, mainEntity, entity, mappedDimensionId, $"{prefix}{integer.Name}Step",
                    0, 0, stepValue, hasConstraintNameSuffix: false, relax: relax, dontRelaxByFormulaTypedId: dontRelaxByFormulaTypedId, getConstraintDetailInfo: getConstraintDetailInfo, domainKeyConstraint : domainKeyConstraint, term: term);
            }
        }
    }

    /// <summary>
    /// Writes a solver solution back into one formula's composition and then walks into every
    /// included recipe, which writes its own composition. Amounts are divided by total, so they
    /// come out relative to this level. Without an optimal solution, every amount written is 0.
    /// Callbacks report changed included formulas to the caller.
    /// </summary>
    public void GetMaterialAmountsForEntity(SolverModel model, int? mappedDimensionId, ICanOptimize mainEntity, string parentEntityIds, ICanOptimize entity, bool useSolution, SolverSolution? solverSolution, double total,
        Action<ICanOptimize>? changedEntity, Action<ICanOptimize>? mainChangedEntity, bool isBlocked,
        HashSet<NorrorelTypedId> optimizableRecipesThatOccurMultipleTimes, ConcurrentDictionary<NorrorelTypedId, double> optimizableRecipesThatOccurMultipleTimesTotalAmount,
        Dictionary<NorrorelTypedId, NorrorelTypedId> optimizableRecipesThatOccurMultipleTimesHavingLargestAmounts)
    {
        // Blocking is inherited down the walk, as when the variables were created, so a formula
        // that was fixed then is also treated as fixed here.
        isBlocked |= IsBlocked(entity);
        bool isFixed = IsFixed(BestmixFormulaOptimizationOn.OptimizationOnTotal, false, mainEntity, entity, isBlocked);
        var mainEntityId = mainEntity.GetTypedId();
        var entityTypedId = entity.GetTypedId();
        var entityIds = $"{parentEntityIds}|{entityTypedId}";
        // factor1 turns amounts into fractions of this level's total: a total of 0.5 gives 2. A
        // total of 0 gives 0, which writes 0 for every amount.
        var factor1 = total == 0 ? 0 : 1 / total;

        //hier wordt voor geoptimaliseerde formules die meerdere keren voorkomen de correcte wijze bepaald
        var components = new Dictionary<NorrorelTypedId, ICanOptimize>();
        var hasChanges = false;
        var blockingValues = new Dictionary<SolverVariable, double>(); //hier wordt een lijst opgebouwd van correctietermen die gebruikt kunnen worden om correcties op basis van foutbijdragen te doen
        // For each declaration priority pair, a sum that ends just below or equal to the other
        // side is nudged up. If the first side sums to 0.300000 and the second to 0.300004, the
        // gap plus 1e-10 is added to the first side's largest variable when amounts are read. The
        // strict checks keep a near-zero second side or a gap of 1e-5 or more unchanged.
        if (useSolution && solverSolution != null && solverSolution.Status == SolverStatus.Optimal)
        {
            var priorities = model.DeclarationPriorityTermsForEntity(mappedDimensionId, mainEntity.GetTypedId(), false);
            if (priorities != null)
            {
                foreach (var (lhsTerms, rhsTerms) in priorities)
                {
                    double maxTermValue = 0;
                    SolverVariable? maxTermVariable = null;
                    double requirementTotal = 0;
                    foreach (var (coefficient, variable) in lhsTerms)
                    {
                        // The first variable is always taken, and later ones replace it only when
                        // their value is strictly larger, so ties keep the earlier variable.
                        var termValue = solverSolution.VariableValue(variable);
                        if (maxTermVariable == null || termValue > maxTermValue)
                        {
                            maxTermVariable = variable;
                            maxTermValue = termValue;
                        }

                        requirementTotal += coefficient * termValue;
                    }

                    double lhsTotal = 0;
                    foreach (var (coefficient, variable) in rhsTerms)
                    {
                        var termValue = solverSolution.VariableValue(variable);
                        lhsTotal += coefficient * termValue;
                    }

                    var shouldBlockFormula = Math.Abs(lhsTotal) > 1e-9 && requirementTotal <= lhsTotal && lhsTotal - requirementTotal < 1e-5;
                    if (maxTermVariable != null && shouldBlockFormula)
                    {
                        // When several pairs point to the same variable, only the largest
                        // correction is kept.
                        var blockingValue = blockingValues.GetValueForKey(maxTermVariable);
                        var newBlockingValue = lhsTotal - requirementTotal + 1e-10;
                        if (newBlockingValue > blockingValue)
                        {
                            blockingValues[maxTermVariable] = newBlockingValue;
                        }
                    }
                }
            }
        }

        // Fixed formulas keep their composition. Only non-fixed formulas get their ingredient and
        // lot amounts rewritten from the solution.
        if (!isFixed)
        {
            // These composition entries are held for constraints that keep a calculated content or
            // main ratio. Any left in the dictionary after the column loop are set to 0. Two
            // entries for the same material make ToDictionary throw.
            var unprocessedCompositionValues = entity.Composition.Where(x => (x as IHasMainConstraint)?.MainConstraintType == MainConstraintType.FixCalcultatedContentOrKeepMainRatio)
                .ToDictionary(x => x.MaterialTypedId);

            // A (material, contract) pair is marked done only after a column gave it an amount
            // above _tol. Later columns for the same pair are then skipped, while zero-valued
            // columns do not block a later non-zero one.
            var solverColumns = new HashSet<(int MaterialTypedIdId, int? ContractId)>();
            var columnsForEntity = model.ColumnsForMainEntity(mappedDimensionId, mainEntityId);

            // Columns without a variable, and columns whose material typed id number equals the
            // recipe domain class id, are skipped.
            foreach (var solverColumnForMaterial in columnsForEntity.Where(x => x.SolverVariable != null).Where(x => x.MaterialTypedId.Id != ((Domain.Domain.DomainModel)model.DomainModel).Recipe.DomainClassId))
            {
                var tpl = (solverColumnForMaterial.MaterialTypedId.Id, solverColumnForMaterial.Contract?.Id);
                if (!solverColumns.Contains(tpl))
                {
                    var compositionValue = GetCompositionValue(mainEntity, entity, solverColumnForMaterial.MaterialConstraint,
                        solverColumnForMaterial.MainMaterialConstraint ?? solverColumnForMaterial.MaterialConstraint,
                        unprocessedCompositionValues, changedEntity);

                    double? amountAbsolute;
                    if (useSolution && solverSolution != null && solverSolution.Status == SolverStatus.Optimal)
                    {
                        // bv is the evaporation factor of the levels below. Dividing by it turns a
                        // variable value back into the amount at this level.
                        var bv = EvaporationFactorLowerLevels(mainEntityId, mainEntity, components, entityTypedId, entity, solverColumnForMaterial);
                        // A value of 0.2 with total 0.5 (factor1 2) and bv 0.8 gives 0.5. Values
                        // within 1e-10 of zero are snapped to 0 before scaling, so rounding noise
                        // is not written.
                        amountAbsolute = solverSolution.VariableValue(solverColumnForMaterial.SolverVariable!) + blockingValues.GetValueForKey(solverColumnForMaterial.SolverVariable!);
                        if (amountAbsolute != null && Math.Abs((double)amountAbsolute) <= 1e-10)
                        {
                            amountAbsolute = 0;
                        }

                        amountAbsolute *= factor1 / bv;
                        if (Math.Abs(amountAbsolute ?? 0) > _tol)
                        {
                            solverColumns.Add(tpl);
                        }
                    }
                    else
                    {
                        amountAbsolute = 0;
                    }

                    // A contract column's amount is stored per contract and then added to what the
                    // composition entry already holds. The base column and every contract column
                    // of one material therefore add up in one entry.
                    if (solverColumnForMaterial.Contract != null)
                    {
                        if (entity.AmountsByContractId != null)
                        {
                            entity.AmountsByContractId[solverColumnForMaterial.Contract.Id] = amountAbsolute ?? 0;
                        }

                        amountAbsolute += compositionValue.AmountAbsolute ?? 0;
                    }

                    SetAmountAbsolute(compositionValue, amountAbsolute, ref hasChanges);
                }
            }

            // Composition entries that no column handled are set to 0, so amounts from an earlier
            // run do not remain.
            entity.Composition
                .Where(x => unprocessedCompositionValues.ContainsKey(x.MaterialTypedId))
                .ForEach(x => SetAmountAbsolute(x, 0, ref hasChanges));
        }

        {
            // Included recipes are handled for fixed formulas too, so their own compositions are
            // still walked. Only non-fixed formulas write the include's amount into their own
            // composition.
            var unprocessedCompositionValues = isFixed ? null : entity.Composition.Where(x => x.MaterialTypeName == nameof(Recipe)).ToDictionary(x => x.MaterialTypedId);

            // Left outer join: each recipe constraint is paired with every main constraint whose
            // id matches, or with itself when none does. With two matching main constraints, the
            // same include is processed twice.
            var mainConstraints = isFixed ? new() : mainEntity.MainMaterialConstraints;
            foreach (var materialConstraintAndConstraint in entity.MaterialConstraints.Where(x => x.MaterialTypeName == nameof(Recipe)).GroupJoin(mainConstraints, x => GetMaterialConstraintId(x.MaterialTypeId, x.ContractId), GetMainMaterialConstraintId,
                (lhs, rhs) => new { MaterialConstraint = lhs, Constraint = rhs }).SelectMany(x => x.Constraint.DefaultIfEmpty(), (x, y) => new
                {
                    x.MaterialConstraint,
                    Constraint = (IHasMaterialConstraint)(y ?? x.MaterialConstraint),
                }))
            {
                var materialTypedId = materialConstraintAndConstraint.MaterialConstraint.MaterialTypedId;
                double? amountAbsolute2 = 0;
                if (useSolution && solverSolution != null && solverSolution.Status == SolverStatus.Optimal)
                {
                    // The include's amount is the sum of every main-formula column that points to
                    // this material through its main constraint, or through its own constraint
                    // when it has no main constraint. Each value is divided by its own lower-level
                    // evaporation factor.
                    var solverColumnsForMaterial =
                        model.ColumnsForMainEntity(mappedDimensionId, mainEntityId).Where(x => x.MainMaterialConstraint?.MaterialTypedId == materialTypedId ||
                                                                                               x.MaterialConstraint.MaterialTypedId == materialTypedId && x.MainMaterialConstraint == null);
                    foreach (var solverColumn in solverColumnsForMaterial)
                    {
                        var bv = EvaporationFactorLowerLevels(mainEntityId, mainEntity, components, entityTypedId, entity, solverColumn);
                        amountAbsolute2 += solverSolution.VariableValue(solverColumn.SolverVariable) / bv;
                    }
                }

                var dictMat = mainEntity.GetSelfOrInclude(materialTypedId);
                if (!isFixed)
                {
                    var compositionValue = GetCompositionValue(mainEntity, entity, materialConstraintAndConstraint.MaterialConstraint, materialConstraintAndConstraint.Constraint,
                        unprocessedCompositionValues!, changedEntity);
                    // The include's composition amount is scaled by factor1 like ingredient
                    // amounts.
                    SetAmountAbsolute(compositionValue, amountAbsolute2 * factor1, ref hasChanges);
                }

                // The recursion receives the unscaled sum as its total for percentual includes,
                // and 1 otherwise. A sum of 0.3 makes the child divide its own amounts by 0.3.
                GetMaterialAmounts(model, mappedDimensionId, mainEntity, entityIds, dictMat, useSolution, solverSolution,
                    dictMat.IsPercentual ? amountAbsolute2 ?? 0 : 1, changedEntity, mainChangedEntity, isBlocked, optimizableRecipesThatOccurMultipleTimes, optimizableRecipesThatOccurMultipleTimesTotalAmount
                    , optimizableRecipesThatOccurMultipleTimesHavingLargestAmounts);
            }

            if (!isFixed)
            {
                // Include entries that no constraint matched are set to 0 before the callbacks
                // run.
                entity.Composition.Where(x => unprocessedCompositionValues!.ContainsKey(x.MaterialTypedId))
                    .ForEach(unprocessedCompositionValue => SetAmountAbsolute(unprocessedCompositionValue, 0, ref hasChanges));
                // Callbacks run only for included formulas: changedEntity is always called, and
                // mainChangedEntity only when some amount actually changed.
                if (!mainEntity.IsMain(entity))
                {
                    if (changedEntity != null)
                    {
                        changedEntity(entity);
                    }

                    if (hasChanges && mainChangedEntity != null)
                    {
                        mainChangedEntity(entity);
                    }
                }
            }

            if (!isFixed)
            {
                // Every material constraint without a composition entry gets a new entry with a
                // percentage base and no amount, so each constrained material has a row to hold a
                // later result.
                entity
                    .Composition.AddRange(entity.MaterialConstraints.Select(x => x.MaterialTypedId).Except(entity.Composition.Select(x => x.MaterialTypedId)).Select(mid => new CompositionValue
                    {
                        Id = mid.Id,
                        MaterialTypeName = mid.TypeName,
                        AmountBaseName = BestmixAmountBase.Percentage.Name
                    }).ToList());
            }
        }
    }

        /// <summary>
        /// Adds ordering constraints between declaration constraints that share a priority key.
        /// Within each key, constraints are grouped by priority level in ascending order, and every
        /// constraint of one level is compared with every constraint of the next. Each comparison
        /// gives a term of the form first sum minus second sum, bounded by a tolerance. Each pair
        /// of term lists is also recorded in the model's declaration priority terms. It returns
        /// early with subModel.Error set when recalculate-to-hundred settings conflict.
        /// </summary>
        private void CreateDeclarationPriorityConstraints(SolverModel model, SolverSubModel subModel, ICanOptimize mainEntity, int? mappedDimensionId, List<SolverColumn> solverColumns, double toleranceOnTotal, string prefix, string postfix, List<DeclarationConstraint> declarationConstraints, List<LabelingListOfIngredientDetailExtraConstraint> extraDeclarationConstraints, SubOptimal subOptimal, Dictionary<NorrorelTypedId, HashSet<(RelaxType, string)>> dontRelaxByFormulaTypedId)
        {

            // Only priority rows with a factor other than 1 count. Each group holds every such row
            // for one priority key, together with the declaration constraint it came from.
            var declarationConstraintsWithPriority = (from ailod in declarationConstraints
                                                      from priority in ailod.LabelingDetailRow.PriorityRows
                                                      where priority.Factor != 1
                                                      group (LabelingDetailPriorityRow: priority, Constraint: ailod) by priority.Key into g
                                                      where g.Any()
                                                      select g).ToList();

            if (declarationConstraintsWithPriority.Any())
            {
                // Both collections are only filled when an equal-compositions constraint exists.
                // Without one, water corrections and the recalculate-to-hundred water term add
                // nothing.
                var topColumns = new HashSet<SolverColumn>();
                var columnsWithWater = new List<(double, SolverColumn)>(); // multiplied by its quotient
                var equalCompositionsConstraint = declarationConstraints.FirstOrDefault(e => e.IsThisAnEqualCompositionsConstraint); // make sure that the colums with equalCompositionsConstraint are included
                if (equalCompositionsConstraint != null)
                {
                    foreach (var solverColumn in solverColumns)
                    {
                        // A column counts as a top column when it takes part in the
                        // equal-compositions constraint. Its water weight is the sum of its
                        // participation in all water constraints.
                        var declarationValue = equalCompositionsConstraint.MaterialsParticipationRehydrated.GetValueForKey(solverColumn.DeclarationKey);
                        if (declarationValue != 0)
                        {
                            topColumns.Add(solverColumn);
                        }
                        declarationValue = declarationConstraints
                                            .Where(ec => ec.Water)
                                            .Sum(ec => ec.MaterialsParticipationRehydrated.GetValueForKey(solverColumn.DeclarationKey));
                        if (declarationValue != 0)
                        {
                            columnsWithWater.Add((declarationValue, solverColumn));
                        }
                    }
                }
                // Priority constraints become objective terms that can be relaxed only when the
                // evaporation-ingredient option is on. That same choice later decides whether the
                // extra constraint is passed along.
                RelaxType evaporationDependentMaterials = subOptimal.Contains(SubOptimal.EvaporationIngredientEqualsEvaporationIngredientOfFormula) ? RelaxType.TermInObjectiveFunction | RelaxType.Declaration : RelaxType.None;
                var declarationPriorityTerms = model.DeclarationPriorityTermsForEntity(mappedDimensionId, mainEntity.GetTypedId(), true);
                foreach (var priorityColumn in declarationConstraintsWithPriority)
                {
                    // The number of rows under this priority key. With exactly two, the matching
                    // extra constraint is passed to the model.
                    int numberOfOccurrences = priorityColumn.Count();
                    // do not relax when this declarationconstraint is also an extra constraint 
                    LabelingListOfIngredientDetailExtraConstraint declarationPriorityWithConstraint = extraDeclarationConstraints?.FirstOrDefault(e => e.PriorityId == priorityColumn.Key) ?? new LabelingListOfIngredientDetailExtraConstraint()
                    {
                        PriorityId = priorityColumn.Key,
                    };
                    // The cost fields are cleared on the extra constraint found in the list
                    // itself, not on a copy, so the caller's object changes too.
                    declarationPriorityWithConstraint.VisualCostTill = null;
                    declarationPriorityWithConstraint.VisualCostFrom = null;
                    declarationPriorityWithConstraint.VisualCostUnit = null;
                    declarationPriorityWithConstraint.CostTill = null;
                    declarationPriorityWithConstraint.CostFrom = null;
                    declarationPriorityWithConstraint.CostUnit = null;

                    // Levels are sorted by priority, and only neighbouring levels are compared.
                    // With levels 1, 2 and 3 holding constraints a and b, then c, then d, the
                    // pairs are (a,c), (b,c) and (c,d).
                    var equalPriorityDeclarationConstraints = priorityColumn.GroupBy(e => e.LabelingDetailPriorityRow.Priority, e => (e.Constraint, e.LabelingDetailPriorityRow.Priority)).OrderBy(e => e.Key).ToArray();
                    for (var index = 0; index < equalPriorityDeclarationConstraints.Length - 1; index++)
                    {
                        foreach (var equalPriorityDeclarationConstraint1 in equalPriorityDeclarationConstraints[index])
                        {
                            var declarationConstraint1 = equalPriorityDeclarationConstraint1.Constraint;
                            var id = equalPriorityDeclarationConstraint1.Priority;
                            foreach (var equalPriorityDeclarationConstraint2 in equalPriorityDeclarationConstraints[index + 1])
                            {
                                var declarationConstraint2 = equalPriorityDeclarationConstraint2.Constraint;
                                // en nu bouwen we de sommen:
                                //       \ deel constraint prioriteit 1  \    \ deel constraint prioriteit 2  \   \deel constraint prioriteit 3 \ ... 
                                //     Som(d(1)xv(1) ... d(n)xv(n))  min  Som(d(m)xv(m) ... d(n)xv(n))  min  Som(d(m)xv(m)  ... d(n)xv(n))  min  ...
                                List<(double, SolverVariable)> varCol1 = new List<(double, SolverVariable)>(solverColumns.Count);
                                List<(double, SolverVariable)> varCol2 = new List<(double, SolverVariable)>(solverColumns.Count);
                                // Both declaration constraints of the pair get their term lists
                                // built in the same way, so the two sums are comparable.
                                List<(DeclarationConstraint, List<(double, SolverVariable)>)> declarationConstraintWithTerms = new List<(DeclarationConstraint, List<(double, SolverVariable)>)>();
                                declarationConstraintWithTerms.Add((declarationConstraint1, varCol1));
                                declarationConstraintWithTerms.Add((declarationConstraint2, varCol2));
                                foreach (var declarationConstraintWithTerm in declarationConstraintWithTerms)
                                {
                                    // Each material participation adds one term for every column
                                    // with the same declaration key. Several columns for one
                                    // material, such as contract columns, each contribute their
                                    // own term.
                                    declarationConstraintWithTerm.Item1.MaterialsParticipationRehydrated.ForEach(materialPart =>
                                    {
                                        foreach (var column in solverColumns)
                                        {
                                            if (column.DeclarationKey == materialPart.Key)
                                            {
                                                declarationConstraintWithTerm.Item2.Add((materialPart.Value, column.SolverVariable));
                                            }
                                        }
                                    });
                                    // For a water declaration, each column's water weight is
                                    // subtracted after scaling by its inverse evaporation factor,
                                    // so the formula must hold that much more water than the
                                    // product.
                                    if (declarationConstraintWithTerm.Item1.Water)
                                    {
                                        foreach (var (factor, solverColumn) in columnsWithWater)
                                        {
                                            // we add these with -1. In other words the formula must contain this amount of water more than the product
                                            declarationConstraintWithTerm.Item2.Add((-factor * ResolveInvEvaporationFactor(solverColumn, mainEntity), solverColumn.SolverVariable));
                                        }
                                    }
                                }
                                // create sums and constraints if needed:
                                TermsForSolver term = null;
                                // term starts null and is built through the operators as the first
                                // sum minus the second.
                                varCol1.ForEach(e => term += e);
                                varCol2.ForEach(e => term -= e);
                                // A missing MinimumDifferencePerc counts as 0. Values up to
                                // 1.01e-10 become 0, and values below 1.01e-6 are raised to _tol:
                                // 5e-7 becomes _tol, while 0.01 stays 0.01.
                                var tol = declarationPriorityWithConstraint.MinimumDifferencePerc ?? default;
                                if (tol != 0)
                                {
                                    if (tol <= 1.01E-10)
                                    {
                                        tol = 0;
                                    }
                                    else if (tol < 1.01E-06)
                                    {
                                        tol = _tol;
                                    }
                                }
                                // only if need to add some restriction: otherwise its empty
                                if (tol != 0)
                                {
                                    // Both constraints of a pair must share the same
                                    // recalculate-to-hundred key; otherwise the build stops with
                                    // an error.
                                    if (declarationConstraint1.RecalculateToHundredKey != declarationConstraint2.RecalculateToHundredKey)
                                    {
                                        subModel.Error = new TokenWithParameters(BestmixToken.ErrMsg_OptimizeRecalculateToHundredQuadratic2);
                                        return;
                                    }
                                    var processSolverColumns = (IEnumerable<SolverColumn>)null;
                                    var recalculateToHundred = declarationConstraint1.RecalculateToHundred;
                                    var recalculateToHundredKey = declarationConstraint1.RecalculateToHundredKey;
                                    {
                                        // Without any recalculate setting or total, an absolute
                                        // main composition with toleranceOnTotal below _tol and a
                                        // known total weight turns the tolerance into an absolute
                                        // amount. With 0.01 and a weight of 1000, the tolerance
                                        // becomes 10.
                                        var hasTotal = mainEntity.HasEvaporationTill || mainEntity.HasTotalOnSub;
                                        var absTol = 1.0;
                                        if (!recalculateToHundred && recalculateToHundredKey == null && !hasTotal)
                                        {
                                            hasTotal = mainEntity.HasAbsoluteComposition;
                                            if (hasTotal)
                                            {
                                                if (toleranceOnTotal < _tol)
                                                {
                                                    var totalWeight = mainEntity.TotalWeight;
                                                    if (totalWeight != null)
                                                    {
                                                        hasTotal = false;
                                                        absTol = (double)totalWeight;
                                                    }
                                                }
                                            }
                                        }
                                        if (!hasTotal)
                                        {
                                            tol = tol * absTol;
                                        }
                                        // A recalculate key cannot be combined with
                                        // recalculate-to-hundred or a total. Otherwise only
                                        // columns whose declaration key starts with the key plus
                                        // "|" are added.
                                        if (recalculateToHundredKey != null)
                                        {
                                            if (recalculateToHundred || hasTotal)
                                            {
                                                subModel.Error = new TokenWithParameters(BestmixToken.ErrMsg_OptimizeRecalculateToHundredQuadratic1);
                                                return;
                                            }
                                            var key = recalculateToHundredKey + "|";
                                            processSolverColumns = solverColumns.Where(e => e.DeclarationKey.StartsWith(key)).ToList();
                                        }
                                        else if (recalculateToHundred || hasTotal)
                                        {
                                            processSolverColumns = solverColumns;
                                        }
                                    }
                                    // When columns are selected, each is added to the term with
                                    // coefficient 1, together with the water correction when
                                    // recalculating to hundred and any top column is among them.
                                    // The tolerance is then set to 0.
                                    if (processSolverColumns != null)
                                    {
                                        processSolverColumns.ForEach(subSolverColumn => term += (1, subSolverColumn.SolverVariable));
                                        if (recalculateToHundred && processSolverColumns.Any(topColumns.Contains))
                                        {
                                            columnsWithWater.ForEach(columnWithWater => term += (columnWithWater.Item1 * -1, columnWithWater.Item2.SolverVariable));
                                        }
                                        tol = 0;
                                    }
                                }
                                // The name joins the priority row and both declaration keys, so
                                // each pair has its own constraint. The tolerance is passed as
                                // both values. The extra constraint is passed only for exactly two
                                // rows or when evaporation relaxing is on.
                                AddConstraintToModel<DeclarationPriorityWithConstraint>(subModel, mainEntity, mainEntity, mappedDimensionId, prefix + "RC" + mainEntity.Id + "DeclarationPrio_" + priorityColumn.First().LabelingDetailPriorityRow.DomainKey + "_" + declarationConstraint1.DomainKey + "_" + declarationConstraint2.DomainKey + postfix, tol, null, tol, null,
                                    evaporationDependentMaterials, dontRelaxByFormulaTypedId,
                                    () => $"Prioriteit {id}/{id + 1} in {mainEntity.GetLabel()}", declarationConstraint1.DomainKey + "|" + declarationConstraint2.DomainKey, term,
                                    (numberOfOccurrences == 2 || evaporationDependentMaterials == (RelaxType.TermInObjectiveFunction | RelaxType.Declaration)) ? declarationPriorityWithConstraint : null,
                                    declarationConstraints, true);
                                // The pair is recorded even when the tolerance is 0.
                                declarationPriorityTerms.Add((varCol1, varCol2));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the row that limits one material's share, chosen by the constraint's unit type,
        /// over the columns that belong to that material. A fixed formula pins the share to its
        /// current composition ratio. Swing limits of the Amount type are merged in and then
        /// consumed. A bound is required before anything is added. Slack bounds and restart data
        /// are attached to the returned response.
        /// </summary>
        private void CreateMaterialConstraint(
           SolverSubModel subModel,
           List<SolverColumn> allSolverColumnsForEntity,
           List<SolverColumn> solverColumns,
           ICanOptimize mainEntity,
           ICanOptimize entity,
           int? mappedDimensionId,
           string prefix,
           string postfix,
           bool relative,
           SubOptimal subOptimal,
           Dictionary<NorrorelTypedId, HashSet<(RelaxType, string)>> dontRelaxByFormulaTypedId,
           bool isMainEntity,
           string entityIds,
           bool hasAbsoluteComposition,
           MaterialConstraint materialConstraint,
           Dictionary<NorrorelTypedId, SwingMaterialConstraint>? swingMaterialConstraintsByMaterialTypedId,
           IHasMaterialConstraint hasMaterialConstraint,
           bool isFixed,
           int fixedCompositionScaleFactor,
           bool hasEvaporationTill,
           bool hasEvaporationTillSub,
           bool isSwingOnlyConstraint,
           Dictionary<MaterialConstraint, SlackMaterialConstraint>? slackMaterialConstraintsDic,
           // For automatically solve infeasible optmizations
           ConcurrentDictionary<RestartLocalMaterialKey, RestartLocalMaterialData>? restartLocalMaterialDatas = null,
           ConcurrentDictionary<RestartLocalMaterialKey, RestartLocalSwingData>? restartLocalMaterialSwingDatas = null
           )
        {
            // lowerBound holds a constraint type here. For fixed formulas it is Absolute when the
            // main formula is formulated as an absolute concentrate at main level, and
            // AmountRecipe otherwise; non-fixed formulas use their own constraint's type.
            var lowerBound = isFixed
                ? mainEntity.HasAbsoluteComposition && mainEntity.FormulateAsConcentrate && mainEntity.IsMain(entity) ? BestmixFormulaMaterialConstraintType.Absolute : BestmixFormulaMaterialConstraintType.AmountRecipe
                : materialConstraint.Constraint.ConstraintType;

            // uomTypeName picks the branch below and is part of the constraint id.
            var uomTypeName = isFixed
                ? lowerBound.Name
                : materialConstraint.Constraint.ConstraintTypeName;

            double? actualMinimum;
            double? actualMaximum;
            bool relaxAllowed = true;
            double invEvaporationFactor = 1;
            var mainEntityTypedId = mainEntity.GetTypedId();
            var entityTypedId = entity.GetTypedId();

            RestartLocalMaterialKey restartLocalMaterialKey = default;
            RestartLocalMaterialData restartLocalMaterialData = null;
            RestartLocalSwingData? restartLocalMaterialSwingData = null;

            // A fixed formula's share is its material amount over the total: 1 for Absolute,
            // otherwise the sum of composition amounts above _tol. With amounts of 40 and 60 and a
            // material amount of 40, the share is 0.4. Minimum and maximum are equal, and a zero
            // total or zero material amount gives 0.
            if (isFixed)
            {
                double totalAbsolute;

                if (uomTypeName == BestmixFormulaMaterialConstraintType.Absolute.Name)
                {
                    // Relevant composition
                    totalAbsolute = 1;
                }
                else
                {
                    // Recipe composition
                    totalAbsolute = entity.Composition.Sum(x => Math.Abs(x.AmountAbsolute ?? 0) > _tol ? x.AmountAbsolute ?? 0 : 0);
                }

                var materialValueAbsolute = entity.Composition.GetByDomainKey(materialConstraint.DomainKey)?.AmountAbsolute;

                if (Math.Abs(totalAbsolute) < _tol || Math.Abs(materialValueAbsolute.GetValueOrDefault()) < _tol)
                {
                    actualMinimum = 0;
                }
                else
                {
                    actualMinimum = materialValueAbsolute / totalAbsolute;
                }

                actualMaximum = actualMinimum;

                // A relative fixed formula uses the scale factor it was given in place of the
                // evaporation factor, and its constraint may not be relaxed.
                if (relative)
                {
                    invEvaporationFactor = fixedCompositionScaleFactor;
                    relaxAllowed = false;
                }
            }
            else
            {
                actualMinimum = _hasMaterialMinMaxLowerUpperLimit.ActualMinimum(materialConstraint.Constraint);

                actualMaximum = _hasMaterialMinMaxLowerUpperLimit.ActualMaximum(materialConstraint.Constraint);

                // In this branch invEvaporationFactor is still 1 when it is stored for a later
                // restart.
                if (restartLocalMaterialDatas != null)
                {
                    restartLocalMaterialKey = new RestartLocalMaterialKey(mainEntityTypedId, entityTypedId, materialConstraint.MaterialTypedId);
                    restartLocalMaterialData = new RestartLocalMaterialData(invEvaporationFactor);
                }

                // Only Amount-type constraints merge swing limits. The swing entry is removed
                // afterwards, so it is applied once.
                if (swingMaterialConstraintsByMaterialTypedId != null &&
                    uomTypeName == BestmixFormulaMaterialConstraintType.Amount.Name)
                {
                    if (swingMaterialConstraintsByMaterialTypedId.GetValueForKey(materialConstraint.MaterialConstraint.MaterialTypedId) is SwingMaterialConstraint swingMaterialConstraint)
                    {
                        if (restartLocalMaterialSwingDatas != null && restartLocalMaterialData != null && (swingMaterialConstraint.Minimum != null || swingMaterialConstraint.Maximum != null))
                        {
                            restartLocalMaterialSwingData = new RestartLocalSwingData(swingMaterialConstraint.Minimum, swingMaterialConstraint.Maximum);
                        }

                        actualMinimum = _hasMaterialMinMaxLowerUpperLimit.ActualMinimum(actualMinimum, swingMaterialConstraint.Minimum);
                        actualMaximum =
                            _hasMaterialMinMaxLowerUpperLimit.ActualMaximum(actualMaximum, swingMaterialConstraint.Maximum);

                        swingMaterialConstraintsByMaterialTypedId.Remove(materialConstraint.MaterialConstraint.MaterialTypedId);
                    }
                }
            }


            // A constraint with no limit at all adds no row, and no restart data is stored for it.
            if (actualMinimum != null || actualMaximum != null)
            {
                var isMainConstraint = hasMaterialConstraint is MainMaterialConstraint;

                // A main constraint with a limit cannot be combined with an evaporation-till level
                // below the main formula.
                if ((actualMinimum != null || actualMaximum != null) && isMainConstraint && hasEvaporationTillSub)
                {
                    subModel.Error = new TokenWithParameters(BestmixToken.ErrMsg_OptimizeMainConstraintAndEvaporationTill);
                    return;
                }

                var materialType = materialConstraint.Constraint.MaterialType.GetRefDefinition();

                // The code in the id tells ingredient, lot and recipe constraints apart: prefix,
                // "RC", entity id, postfix, code, type name and constraint id.
                var materialCode = materialConstraint.MaterialConstraint.IsIngredient
                    ? "Ing"
                    : materialConstraint.MaterialConstraint.IsLot
                    ? "Lot"
                    : "RC";

                var constraintId = $"{prefix}RC{entity.Id}{postfix}{materialCode}{uomTypeName}{materialConstraint.MaterialConstraint.Id}";

                IEnumerable<SolverColumn> variableNames;

                // Ingredient and lot columns are matched by foreign type and id; other constraints
                // are matched by raw material id.
                if (materialConstraint.MaterialConstraint.IsIngredient || materialConstraint.MaterialConstraint.IsLot)
                {
                    variableNames = solverColumns.Where(x => x.ObjectForeignName == materialType && x.ObjectForeignId == materialConstraint.Constraint.MaterialId);
                }
                else
                {
                    variableNames = solverColumns.Where(x => x.RawMaterialId == materialConstraint.Constraint.MaterialId);
                }

                // Main-constraint types are divided by every column of the formula, while other
                // types use only the columns passed in.
                var solverColumnForConstraint = lowerBound.IsMainConstraint() ? allSolverColumnsForEntity : solverColumns;

                var slackMaterialConstraint = slackMaterialConstraintsDic?.GetValueForKey(materialConstraint.MaterialConstraint);

                // A slack setting takes precedence over input swing. When neither applies, the
                // constraint is not relaxed.
                var defaultRelaxType = slackMaterialConstraint != null
                    ? RelaxType.Slack
                    : subModel.SubOptimal.Contains(SubOptimal.AllowInputSwing)
                    ? RelaxType.Swing
                    : RelaxType.None;

                ConstraintResponse constraintResponse = null;

                // Absolute, recipe, concentrate and plain amount types share this path, and the
                // unit decides which factor resolver is used.
                if (uomTypeName == BestmixFormulaMaterialConstraintType.Absolute.Name ||
                    uomTypeName == BestmixFormulaMaterialConstraintType.AmountRecipe.Name ||
                    uomTypeName == BestmixFormulaMaterialConstraintType.AbsoluteRecipe.Name ||
                    uomTypeName == BestmixFormulaMaterialConstraintType.Amount.Name ||
                    uomTypeName == BestmixFormulaMaterialConstraintType.AmountConcentrate.Name ||
                    uomTypeName == BestmixFormulaMaterialConstraintType.AbsoluteConcentrate.Name ||
                    (!isMainEntity && uomTypeName == BestmixFormulaMaterialConstraintType.Amount.Name))
                {
                    // Absolute constraints, plain amounts on a non-absolute main formula without
                    // evaporation-till, and any non-absolute, non-relative level are bounded on
                    // the material columns alone.
                    if (uomTypeName == BestmixFormulaMaterialConstraintType.Absolute.Name ||
                        (uomTypeName == BestmixFormulaMaterialConstraintType.Amount.Name && !(!isMainConstraint && relative) && !mainEntity.HasAbsoluteComposition && !mainEntity.HasEvaporationTill) ||
                        (!hasAbsoluteComposition && !relative))
                    {
                        Func<SolverColumn, ICanOptimize, string?, string?, object, double> invEvaporationFactorAction;

                        // Absolute uses the evaporation factor of the lower levels; other types
                        // use the column's own inverse factor.
                        if (uomTypeName == BestmixFormulaMaterialConstraintType.Absolute.Name)
                        {
                            invEvaporationFactorAction = ResolveInvEvaporationFactorLowerLevels;
                        }
                        else
                        {
                            invEvaporationFactorAction = ResolveInvEvaporationFactor;
                        }

                        // The formula the constraint reports on is this level when its own
                        // constraint is in force and it is not a concentrate; otherwise it is the
                        // main formula.
                        constraintResponse = AddConstraintToModel<MaterialWithConstraint>(
                            subModel,
                            mainEntity,
                            mappedDimensionId,
                            constraintId,
                            isFixed,
                            actualMinimum,
                            actualMaximum,
                            invEvaporationFactor,
                            invEvaporationFactor,
                            relaxAllowed,
                            defaultRelaxType,
                            dontRelaxByFormulaTypedId,
                            materialConstraint.GetConstraintDetailInfo,
                            ReferenceEquals(materialConstraint.Constraint, materialConstraint.MaterialConstraint) && !entity.IsConcentrate ? entity : mainEntity,
                            materialConstraint.DomainKey,
                            null,
                            variableNames,
                            invEvaporationFactorAction,
                            restrictionSensitivity: materialConstraint.MaterialConstraint,
                            false,
                            false);
                    }
                    else
                    {
                        Func<SolverColumn, ICanOptimize, string?, string?, object, double> invEvaporationFactorAction;

                        bool rebalanceNutrientValues;

                        // The remaining amount types are divided by a sum of columns. Recipe and
                        // concentrate variants use lower-level factors; otherwise only output
                        // columns form the denominator.
                        if (uomTypeName == BestmixFormulaMaterialConstraintType.AbsoluteRecipe.Name ||
                            uomTypeName == BestmixFormulaMaterialConstraintType.AbsoluteConcentrate.Name)
                        {
                            invEvaporationFactorAction = ResolveInvEvaporationFactorLowerLevels;
                            rebalanceNutrientValues = true;
                        }
                        else
                        {
                            invEvaporationFactorAction = ResolveInvEvaporationFactor;
                            rebalanceNutrientValues = true;
                            solverColumnForConstraint = new List<SolverColumn>(solverColumnForConstraint.Where(x => x.IsOutput));
                        }

                        constraintResponse = AddConstraintToModel<MaterialWithConstraint>(
                            subModel,
                            mainEntity,
                            mappedDimensionId,
                            constraintId,
                            isFixed,
                            actualMinimum,
                            actualMaximum,
                            invEvaporationFactor,
                            invEvaporationFactor,
                            relaxAllowed,
                            defaultRelaxType,
                            dontRelaxByFormulaTypedId,
                            materialConstraint.GetConstraintDetailInfo,
                            ReferenceEquals(materialConstraint.Constraint, materialConstraint.MaterialConstraint) ? entity : mainEntity,
                            materialConstraint.DomainKey,
                            null,
                            variableNames,
                            invEvaporationFactorAction,
                            null,
                            solverColumnForConstraint,
                            ResolveInvEvaporationFactor,
                            rebalanceNutrientValues: rebalanceNutrientValues,
                            restrictionSensitivity: materialConstraint.MaterialConstraint,
                            null,
                            null,
                            false,
                            false,
                            null);
                    }
                }
                else if (uomTypeName == BestmixFormulaMaterialConstraintType.AbsoluteDM.Name ||
                    uomTypeName == BestmixFormulaMaterialConstraintType.AbsoluteRef.Name)
                {

                    // Without a dry-matter or reference nutrient id, no row is added, so the
                    // limits are dropped.
                    var referenceNutrientId = uomTypeName == BestmixFormulaMaterialConstraintType.AbsoluteDM.Name
                        ? _nutrientDryMatterId
                        : mainEntity.ReferenceNutrientId;

                    if (referenceNutrientId != null)
                    {
                        constraintResponse = AddConstraintToModel<MaterialWithConstraint>(
                            subModel,
                            mainEntity,
                            mappedDimensionId,
                            constraintId,
                            isFixed,
                            actualMinimum,
                            actualMaximum,
                            invEvaporationFactor,
                            invEvaporationFactor,
                            relaxAllowed,
                            defaultRelaxType,
                            dontRelaxByFormulaTypedId,
                            materialConstraint.GetConstraintDetailInfo,
                            entity,
                            materialConstraint.DomainKey,
                            referenceNutrientId.ToString(),
                            variableNames,
                            ResolveNutrientValueFactor,
                            restrictionSensitivity: materialConstraint.MaterialConstraint,
                            false,
                            false);
                    }
                }
                else if (uomTypeName == BestmixFormulaMaterialConstraintType.AmountDMRecipe.Name ||
                    uomTypeName == BestmixFormulaMaterialConstraintType.AmountRefRecipe.Name ||
                    uomTypeName == BestmixFormulaMaterialConstraintType.AmountDM.Name ||
                    uomTypeName == BestmixFormulaMaterialConstraintType.AmountRef.Name)
                {
                    int? referenceNutrientId;

                    // Recipe-relative reference amounts use this formula's reference nutrient;
                    // plain reference amounts use the main formula's.
                    if (uomTypeName == BestmixFormulaMaterialConstraintType.AmountDMRecipe.Name ||
                        uomTypeName == BestmixFormulaMaterialConstraintType.AmountDM.Name)
                    {
                        referenceNutrientId = _nutrientDryMatterId;
                    }
                    else if (uomTypeName == BestmixFormulaMaterialConstraintType.AmountRefRecipe.Name)
                    {
                        referenceNutrientId = entity.ReferenceNutrientId;
                    }
                    else
                    {
                        referenceNutrientId = mainEntity.ReferenceNutrientId;
                    }

                    if (referenceNutrientId != null)
                    {
                        constraintResponse = AddConstraintToModel<MaterialWithConstraint>(
                            subModel,
                            mainEntity,
                            mappedDimensionId,
                            constraintId,
                            isFixed,
                            actualMinimum,
                            actualMaximum,
                            invEvaporationFactor,
                            invEvaporationFactor,
                            relaxAllowed,
                            defaultRelaxType,
                            dontRelaxByFormulaTypedId,
                            materialConstraint.GetConstraintDetailInfo,
                            entity,
                            materialConstraint.DomainKey,
                            referenceNutrientId.ToString(),
                            variableNames,
                            ResolveNutrientValueFactor,
                            referenceNutrientId.ToString(),
                            solverColumnForConstraint,
                            ResolveNutrientValueFactor,
                            rebalanceNutrientValues: false,
                            restrictionSensitivity: materialConstraint.MaterialConstraint,
                            null,
                            null,
                            false,
                            false,
                            null);
                    }
                }
                else if (uomTypeName == BestmixFormulaMaterialConstraintType.AmountExternalSum.Name &&
                    _referenceExternalConstraintId != null)
                {
                    // An external-sum amount needs a configured reference external constraint; its
                    // numerator factor comes from that constraint.
                    var externalConstraint = _externalConstraintsById[_referenceExternalConstraintId.Value];

                    constraintResponse = AddConstraintToModel<MaterialWithConstraint>(
                        subModel,
                        mainEntity,
                        mappedDimensionId,
                        constraintId,
                        isFixed,
                        actualMinimum,
                        actualMaximum,
                        invEvaporationFactor,
                        invEvaporationFactor,
                        relaxAllowed,
                        defaultRelaxType,
                        dontRelaxByFormulaTypedId,
                        materialConstraint.GetConstraintDetailInfo,
                        entity,
                        _referenceExternalConstraintId.Value.ToString(),
                        null,
                        variableNames,
                        ResolveInvEvaporationFactorLowerLevels,
                        null,
                        solverColumnForConstraint,
                        ResolveExternalMaterialConstraintFactorNumeratorWithInvEvaporationFactorLowerLevels,
                        rebalanceNutrientValues: false,
                        restrictionSensitivity: materialConstraint.MaterialConstraint,
                        null,
                        null,
                        false,
                        false,
                        null);
                }

                if (constraintResponse != null)
                {
                    // The relax variables the model created for this constraint become the slack
                    // variables and take the slack limits as bounds.
                    if (slackMaterialConstraint != null)
                    {
                        slackMaterialConstraint.SlackSolverVariables = constraintResponse.Relax.Select(x => x.SolverVariable).ToList();
                        foreach (var slackSolverVariable in slackMaterialConstraint.SlackSolverVariables)
                        {
                            subModel.SolverMatrix.SetVariableBound(slackSolverVariable, slackMaterialConstraint.Minimum, slackMaterialConstraint.Maximum);
                        }
                    }

                    constraintResponse.IsSwingOnlyConstraint = isSwingOnlyConstraint;
                }

                // Remember for automatically solving infeasible optmizations
                if (constraintResponse != null && restartLocalMaterialData != null)
                {
                    // Restart data is stored only when a row was added. TryAdd keeps an existing
                    // entry for the same key, and the swing data is stored under that same key.
                    restartLocalMaterialData.ConstraintResponse = constraintResponse;
                    restartLocalMaterialDatas.TryAdd(restartLocalMaterialKey, restartLocalMaterialData);
                    if (restartLocalMaterialSwingData != null)
                    {
                        restartLocalMaterialSwingDatas.TryAdd(restartLocalMaterialKey, restartLocalMaterialSwingData);
                    }
                }
            }
        }
}
