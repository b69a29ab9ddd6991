/*
 * Writes an optimizer solution back into an entity's composition. Each solver variable value is
 * scaled to a fraction of the given total and stored as an absolute amount on a composition value.
 * Non-recipe materials are handled first and recipe materials second. Each recipe material
 * recurses through GetMaterialAmounts with a longer entity path. Before that, small correction
 * values are gathered from the model's priority terms and added to chosen variables.
 * GetCompositionValue finds or creates the composition entry and picks its amount base, and
 * SetAmountAbsolute writes the amount and raises hasChanges, which decides whether
 * mainChangedEntity is called.
 */
using System.Collections.Concurrent;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Optimization.Solvers;
using Bestmix.Domain.DomainObjects.Formulas;


namespace Bestmix.Business.Solver;


public sealed partial class Optimizer
{
    public void GetMaterialAmountsForEntity(SolverModel model, int? mappedDimensionId, ICanOptimize mainEntity, string parentEntityIds, ICanOptimize entity, bool useSolution, SolverSolution? solverSolution, double total,
        Action<ICanOptimize>? changedEntity, Action<ICanOptimize>? mainChangedEntity, bool isBlocked,
        HashSet<NorrorelTypedId> optimizableRecipesThatOccurMultipleTimes, ConcurrentDictionary<NorrorelTypedId, double> optimizableRecipesThatOccurMultipleTimesTotalAmount,
        Dictionary<NorrorelTypedId, NorrorelTypedId> optimizableRecipesThatOccurMultipleTimesHavingLargestAmounts)
    {
        // isBlocked is passed into the recursive call below, so once an entity is blocked every
        // entity beneath it is also treated as blocked.
        isBlocked |= IsBlocked(entity);
        // When fixed, no composition value is written, but the recipe loop still runs (with no
        // main constraints) so nested recipes are still visited.
        bool isFixed = IsFixed(BestmixFormulaOptimizationOn.OptimizationOnTotal, false, mainEntity, entity, isBlocked);
        var mainEntityId = mainEntity.GetTypedId();
        var entityTypedId = entity.GetTypedId();
        // The path grows by one typed id per level, joined with '|': parent path "P" and entity id
        // "E" give "P|E". It selects columns through UsedByEntity and is handed down to the nested
        // call.
        var entityIds = $"{parentEntityIds}|{entityTypedId}";
        // Turns solver amounts into shares of total; a total of 0 yields factor 0, so every
        // written amount becomes 0 instead of dividing by zero.
        var factor1 = total == 0 ? 0 : 1 / total;

        //hier wordt voor geoptimaliseerde formules die meerdere keren voorkomen de correcte wijze bepaald
        var components = new Dictionary<NorrorelTypedId, ICanOptimize>();
        var hasChanges = false;
        var blockingValues = new Dictionary<SolverVariable, double>(); //hier wordt een lijst opgebouwd van correctietermen die gebruikt kunnen worden om correcties op basis van foutbijdragen te doen
        // Corrections are only computed from an optimal solution; otherwise blockingValues stays
        // empty.
        if (useSolution && solverSolution != null && solverSolution.Status == SolverStatus.Optimal)
        {
            var priorities = model.DeclarationPriorityTermsForEntity(mappedDimensionId, mainEntity.GetTypedId(), false);
            if (priorities != null)
            {
                foreach (var (lhsTerms, rhsTerms) in priorities)
                {
                    double maxTermValue = 0;
                    // The first term always sets maxTermVariable, even if its value is negative;
                    // later terms replace it only when strictly larger.
                    SolverVariable? maxTermVariable = null;
                    double requirementTotal = 0;
                    foreach (var (coefficient, variable) in lhsTerms)
                    {
                        var termValue = solverSolution.VariableValue(variable);
                        if (maxTermVariable == null || termValue > maxTermValue)
                        {
                            maxTermVariable = variable;
                            maxTermValue = termValue;
                        }

                        // requirementTotal is the weighted sum over lhsTerms, while lhsTotal below
                        // is the weighted sum over rhsTerms.
                        requirementTotal += coefficient * termValue;
                    }

                    double lhsTotal = 0;
                    foreach (var (coefficient, variable) in rhsTerms)
                    {
                        var termValue = solverSolution.VariableValue(variable);
                        lhsTotal += coefficient * termValue;
                    }

                    // Only near-tight rows qualify: the rhsTerms sum must be non-zero, at least
                    // the lhsTerms sum, and exceed it by under 1e-5. Example: 0.5 against 0.499995
                    // (gap 5e-6) qualifies, a gap of 2e-5 does not.
                    var shouldBlockFormula = Math.Abs(lhsTotal) > 1e-9 && requirementTotal <= lhsTotal && lhsTotal - requirementTotal < 1e-5;
                    if (maxTermVariable != null && shouldBlockFormula)
                    {
                        var blockingValue = blockingValues.GetValueForKey(maxTermVariable);
                        // The correction is the gap plus 1e-10; when several rows choose the same
                        // variable, only the largest correction is kept.
                        var newBlockingValue = lhsTotal - requirementTotal + 1e-10;
                        if (newBlockingValue > blockingValue)
                        {
                            blockingValues[maxTermVariable] = newBlockingValue;
                        }
                    }
                }
            }
        }

        if (!isFixed)
        {
            // Holds the non-recipe entries not yet matched to a column; GetCompositionValue
            // removes each one it reuses, and those left over are zeroed afterwards. ToDictionary
            // throws on a duplicate MaterialTypedId.
            var unprocessedCompositionValues = entity.Composition.Where(x => x.MaterialTypeName != nameof(Recipe))
                .ToDictionary(x => x.MaterialTypedId);

            // A (material, contract) pair is added only once its amount exceeds _tol, so a
            // near-zero column does not stop a later column with the same pair.
            var solverColumns = new HashSet<(int MaterialTypedIdId, int? ContractId)>();
            var columnsForEntity = model.ColumnsForMainEntity(mappedDimensionId, mainEntityId);

            // Only columns that carry a variable, belong to this entity and are not recipes.
            foreach (var solverColumnForMaterial in columnsForEntity.Where(x => x.SolverVariable != null && x.EntityTypedId == entityTypedId).Where(x => x.MaterialTypedId.DomainTypeName != nameof(Recipe)))
            {
                var tpl = (solverColumnForMaterial.MaterialTypedId.Id, solverColumnForMaterial.Contract?.Id);
                if (!solverColumns.Contains(tpl))
                {
                    // A matching main material constraint, when present, decides the amount base
                    // instead of the column's own constraint.
                    var compositionValue = GetCompositionValue(mainEntity, entity, solverColumnForMaterial.MaterialConstraint,
                        (IHasMaterialConstraint)solverColumnForMaterial.MainMaterialConstraint ?? solverColumnForMaterial.MaterialConstraint,
                        unprocessedCompositionValues, changedEntity);

                    double? amountAbsolute;
                    if (useSolution && solverSolution != null && solverSolution.Status == SolverStatus.Optimal)
                    {
                        var bv = EvaporationFactorLowerLevels(mainEntityId, mainEntity, components, entityTypedId, entity, solverColumnForMaterial);
                        // The variable's value plus any correction gathered above for that same
                        // variable.
                        amountAbsolute = solverSolution.VariableValue(solverColumnForMaterial.SolverVariable!) + blockingValues.GetValueForKey(solverColumnForMaterial.SolverVariable!);
                        if (amountAbsolute != null && Math.Abs((double)amountAbsolute) <= 1e-10)
                        {
                            amountAbsolute = 0;
                        }

                        // Example: value 30, total 100, evaporation factor 1.2 gives 30 × 0.01 /
                        // 1.2 = 0.25.
                        amountAbsolute *= factor1 / bv;
                        if (Math.Abs(amountAbsolute ?? 0) > _tol)
                        {
                            solverColumns.Add(tpl);
                        }
                    }
                    else
                    {
                        // Without an optimal solution every matched non-recipe amount is written
                        // as 0.
                        amountAbsolute = 0;
                    }

                    // Columns of one material under different contracts map to the same
                    // composition entry, so each contract's amount is stored separately and also
                    // added to the entry: 0.2 and 0.1 sum to 0.3 on the entry.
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

            // Non-recipe entries that no column claimed are reset to 0.
            entity.Composition
                .Where(x => unprocessedCompositionValues.ContainsKey(x.MaterialTypedId))
                .ForEach(x => SetAmountAbsolute(x, 0, ref hasChanges));
        }

        {
            // Stays null when fixed, because no composition value is written in that case.
            var unprocessedCompositionValues = isFixed ? null : entity.Composition.Where(x => x.MaterialTypeName == nameof(Recipe)).ToDictionary(x => x.MaterialTypedId);

            var mainConstraints = isFixed ? new() : mainEntity.MainMaterialConstraints;
            // Left outer join: each recipe constraint is paired with the main constraint whose
            // DomainKey matches one built from this constraint and this entity; without a match
            // the constraint stands in for itself, which GetCompositionValue detects by reference.
            foreach (var materialConstraintAndConstraint in entity.MaterialConstraints.Where(x => x.MaterialTypeName == nameof(Recipe)).GroupJoin(mainConstraints, x => new MainMaterialConstraint(x.MaterialTypeName, x.Id, x.IsConcentrate, entityTypedId.DomainTypeName, entity.Id).DomainKey, y => y.DomainKey,
                (lhs, rhs) => new { MaterialConstraint = lhs, Constraint = rhs }).SelectMany(x => x.Constraint.DefaultIfEmpty(), (x, y) => new
                {
                    x.MaterialConstraint,
                    Constraint = (IHasMaterialConstraint)y ?? x.MaterialConstraint,
                }))
            {
                var materialTypedId = materialConstraintAndConstraint.MaterialConstraint.MaterialTypedId;
                // Remains 0 when there is no optimal solution, so the recipe share and the nested
                // total become 0.
                double? amountAbsolute2 = 0;
                if (useSolution && solverSolution != null && solverSolution.Status == SolverStatus.Optimal)
                {
                    // A column belongs to this recipe when the recipe, included here, lies on its
                    // path: its own columns and those of the formulas it includes. The recipe
                    // amount is the sum over all such columns, each divided by its evaporation factor.
                    var solverColumnsForMaterial =
                        model.ColumnsForMainEntity(mappedDimensionId, mainEntityId).Where(x => !x.IsSlack && x.UsedByEntity(entityIds, materialTypedId));
                    // Slack columns are left out, and no correction from blockingValues is added
                    // here, unlike the non-recipe case.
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
                    // The recipe's share of total, written only when not fixed.
                    SetAmountAbsolute(compositionValue, amountAbsolute2 * factor1, ref hasChanges);
                }

                // A percentual recipe gets its summed amount as total, so its components become
                // shares of the recipe amount (sum 40 gives factor 1/40); otherwise total 1 keeps
                // the raw values divided only by their evaporation factors.
                GetMaterialAmounts(model, mappedDimensionId, mainEntity, entityIds, dictMat, useSolution, solverSolution,
                    dictMat.IsPercentual ? amountAbsolute2 ?? 0 : 1, changedEntity, mainChangedEntity, isBlocked, optimizableRecipesThatOccurMultipleTimes, optimizableRecipesThatOccurMultipleTimesTotalAmount
                    , optimizableRecipesThatOccurMultipleTimesHavingLargestAmounts);
            }

            if (!isFixed)
            {
                // Recipe entries with no recipe constraint are zeroed.
                entity.Composition.Where(x => unprocessedCompositionValues!.ContainsKey(x.MaterialTypedId))
                    .ForEach(unprocessedCompositionValue => SetAmountAbsolute(unprocessedCompositionValue, 0, ref hasChanges));
                // Callbacks are skipped for the main entity; changedEntity fires for every other
                // entity, mainChangedEntity only when an amount changed.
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
                // Each constrained material still missing from the composition gets an empty
                // percentage entry with no absolute amount.
                entity
                    .Composition.AddRange(entity.MaterialConstraints.Select(x => x.MaterialTypedId).Except(entity.Composition.Select(x => x.MaterialTypedId)).Select(mid => new CompositionValue
                    {
                        Id = mid.Id,
                        MaterialTypeName = mid.DomainTypeName,
                        AmountBaseName = BestmixAmountBase.Percentage.Name
                    }).ToList());
            }
        }
    }

    /// <summary>
    /// Flags a change when null-ness differs or the values differ by more than 1e-8; the new value
    /// is written either way, so 0.3 replacing 0.300000005 is stored but not flagged.
    /// </summary>
    private void SetAmountAbsolute(CompositionValue compositionValue, double? amountAbsolute, ref bool hasChanges)
    {
        hasChanges |= amountAbsolute.HasValue != compositionValue.AmountAbsolute.HasValue ||
                      Math.Abs(amountAbsolute.GetValueOrDefault() - compositionValue.AmountAbsolute.GetValueOrDefault()) > 1e-8;
        compositionValue.AmountAbsolute = amountAbsolute;
    }

    /// <summary>
    /// Reuses an unprocessed entry (removing it from the dictionary), else looks up the entry by
    /// DomainKey and adds a new one if none exists, then derives its amount base from the
    /// constraint type.
    /// </summary>
    private CompositionValue GetCompositionValue(ICanOptimize mainEntity, ICanOptimize entity, MaterialConstraint materialConstraint, IHasMaterialConstraint constraint,
        Dictionary<NorrorelTypedId, CompositionValue> unprocessedCompositionValues, Action<ICanOptimize>? changedEntity)
    {
        CompositionValue compositionValue;
        if (unprocessedCompositionValues.TryGetValue(materialConstraint.MaterialTypedId, out compositionValue!))
        {
            unprocessedCompositionValues.Remove(materialConstraint.MaterialTypedId);
        }
        else
        {
            compositionValue = new CompositionValue
            {
                MaterialTypeName = materialConstraint.MaterialTypeName,
                Id = materialConstraint.Id,
                IsConcentrate = materialConstraint.IsConcentrate,
                IsActiveProduct = materialConstraint.IsActiveProduct
            };

            var cvById = entity.Composition.GetByDomainKey(compositionValue.DomainKey);
            if (cvById == null)
            {
                entity.Composition.Add(compositionValue);
            }
            else
            {
                compositionValue = cvById;
            }
        }

        var isMain = mainEntity.IsMain(entity);
        // True for a non-main entity whose constraint came from a matched main constraint rather
        // than from itself.
        var hasMainConstraint = !isMain && !ReferenceEquals(constraint, materialConstraint);
        NorrorelEnum amountBaseName;
        // Absolute bases apply only to the main entity or to main-constrained materials; the
        // "Main" variants mark the latter.
        if ((isMain || hasMainConstraint) && constraint.ConstraintTypeName == BestmixFormulaMaterialConstraintType.Absolute.Name)
        {
            amountBaseName = hasMainConstraint ? BestmixAmountBase.AbsoluteMain : BestmixAmountBase.Absolute;
        }
        else if ((isMain || hasMainConstraint) && constraint.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AbsoluteDM.Name)
        {
            amountBaseName = hasMainConstraint ? BestmixAmountBase.AbsoluteOnDryMatterMain : BestmixAmountBase.AbsoluteOnDryMatter;
        }
        else if ((isMain || hasMainConstraint) && constraint.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AbsoluteRef.Name)
        {
            amountBaseName = hasMainConstraint ? BestmixAmountBase.AbsoluteOnReferenceNutrientMain : BestmixAmountBase.AbsoluteOnReferenceNutrient;
        }
        else if (hasMainConstraint && constraint.ConstraintTypeName == BestmixFormulaMaterialConstraintType.Amount.Name)
        {
            // A plain Amount constraint becomes PercentageMain only under a main constraint;
            // otherwise it falls through to Percentage.
            amountBaseName = BestmixAmountBase.PercentageMain;
        }
        else if (constraint.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AmountDM.Name ||
                 constraint.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AmountDMRecipe.Name)
        {
            amountBaseName =
                hasMainConstraint ? BestmixAmountBase.PercentageOnDryMatterMain : BestmixAmountBase.PercentageOnDryMatter;
        }
        else if (constraint.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AmountRef.Name ||
                 constraint.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AmountRefRecipe.Name)
        {
            amountBaseName =
                hasMainConstraint ? BestmixAmountBase.PercentageOnReferenceNutrientMain : BestmixAmountBase.PercentageOnReferenceNutrient;
        }
        else
        {
            // Any other constraint type, including Amount without a main constraint, gets
            // Percentage.
            amountBaseName = BestmixAmountBase.Percentage;
        }

        //Omdat de bestmixoptimalisatie ook wordt gebruikt bij de verfijning en een besparing gevonden wordt (bv. van een op een andere wijze niet te vinden) kan het voor kunnen
        //komen dat voorheen een bepaalde stof percentage ipv exact, exact is geworden. bv. van PercentageMain naar AbsoluteMain
        //Nu wordt gecontroleerd of de sturing verandert en wordt als sturing exact bij de
        //invoer direct de optimalisatie gecommuniveerd met de gebuikersinterface
        if (compositionValue.AmountBaseName != amountBaseName.Name)
        {
            compositionValue.AmountBaseName = amountBaseName.Name;
            // The main entity itself is not reported through changedEntity when only its amount
            // base changes.
            if (!isMain && changedEntity != null)
            {
                changedEntity(entity);
            }
        }

        return compositionValue;
    }
}
