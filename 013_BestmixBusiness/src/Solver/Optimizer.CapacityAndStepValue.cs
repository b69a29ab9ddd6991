using System.Data;

using Norrorel.Framework;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;

using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Optimization.Solvers;

namespace Bestmix.Business.Solver;

public sealed partial class Optimizer
{
    public void ApplyCapacity(SolverModel model, SolverSubModel subModel, ICanOptimize mainEntity, ICanOptimize entity,
        int? mappedDimensionId, List<SolverColumn> solverColumns, List<SolverColumn> capacitySolverColumns,
        double? maximum, BestmixFormulaMaterialConstraintType constraintType,
        SolverColumn.eConstraintAsBound constraintAsBound, double capacity, string name, string prefix, bool relative,
        Dictionary<MaterialConstraint, SlackMaterialConstraint> slackMaterialConstraintsDic, string? domainKeyConstraint = null,
        Func<string>? getConstraintDetailInfo = null, 
        Dictionary<NorrorelTypedId, HashSet<(RelaxType, string)>>? dontRelaxByFormulaTypedId = null)
    {
        var nominalCapacity = capacity;
        // For an absolute percentual formula the capacity is a share of the batch, e.g. 0.25 with
        // TotalWeight 2000 gives 500; nominalCapacity keeps the unscaled 0.25 for the subtraction
        // branch.
        if (!relative && entity.IsPercentual && entity.HasAbsoluteComposition)
        { capacity *= entity.TotalWeight!.Value; } // If the formula is percentual multiply by total weight
        else 
        {
            // For non-percentual or evaporating entities the capacity is scaled into solver units,
            // and nominalCapacity follows it so both branches below see the scaled value.
            capacity *= entity.OptimizationEvaporationFactor; // The capacity means the capacity in the solver (that is multiplied by evap factor) but expressed in nominal kg
            nominalCapacity = capacity;
        }

        // A zero capacity adds no bound or constraint at all; it is not treated as a cap of zero.
        if (capacity != 0)
        {
            // if this is unsoluble also modify solvers capacity so it can solve
            ConstraintResponse? constraintResponse = null;
            // relaxColumns stays null only when the slack dictionary is null; otherwise it is the
            // flattened list of slack variables of the capacity columns' material constraints,
            // possibly empty.
            var relaxColumns = slackMaterialConstraintsDic == null ? null : capacitySolverColumns.Select(sc=>slackMaterialConstraintsDic.GetValueForKey(sc.MaterialConstraint)?.SlackSolverVariables).Where(vars=>vars != null).SelectMany(vars=>vars).ToList();
            // Existing relax columns take priority: they force BecauseUnsolvable, which routes to
            // the subtraction branch and later to the _RELAX constraint.
            var relax = relaxColumns != null && relaxColumns.Any() ? RelaxType.BecauseUnsolvable : subModel.SubOptimal.Contains(SubOptimal.RelaxPowderConstraintIfNoSolutionFound) ? RelaxType.RelaxImmutable_If_NoSolutionFound_Or_Target_Cost_LT_InputAdvanced : RelaxType.No;

            // A plain variable bound or simple constraint is only valid when the cap is absolute,
            // unrelaxed and free of evaporation-till effects.
            if (!relative && relax != RelaxType.BecauseUnsolvable && !entity.HasEvaporationTill)
            {
                // With a single column and no powder relaxation, the cap becomes a variable bound
                // instead of a row, which cannot be relaxed later.
                if (capacitySolverColumns.Count == 1 && !subModel.SubOptimal.Contains(SubOptimal.RelaxPowderConstraintIfNoSolutionFound))
                { 
                    // The bound is only tightened, never loosened: a capacity at or above the
                    // current maximum leaves the variable untouched.
                    if (capacity <= capacitySolverColumns[0].SolverVariable.Maximum.GetValueOrDefault(double.MaxValue))
                    {
                        // The existing lower bound is kept so that tightening the top does not
                        // drop a minimum set elsewhere.
                        var bottom = capacitySolverColumns[0].SolverVariable.Minimum.GetValueOrDefault();
                        var top = capacitySolverColumns[0].SolverVariable.Maximum.GetValueOrDefault(double.MaxValue);
                        if (capacity < top)
                        {
                            subModel.SolverMatrix.SetVariableBound(capacitySolverColumns[0].SolverVariable, bottom, capacity);
                        }
                    }
                }

                // Several columns share one cap, or relaxation is requested, so a real constraint
                // row is needed rather than a bound.
                if (capacitySolverColumns.Count > 1 || subModel.SubOptimal.Contains(SubOptimal.RelaxPowderConstraintIfNoSolutionFound)) // No relajavel con modo estricto & multi materias primas
                { 
                    constraintResponse = AddConstraintToModel<WithConstraint>(subModel, mainEntity, mappedDimensionId,
                        $"{prefix}RC{entity.Id}{name}_MaxCap", false, null, capacity, factorNumerator: 1, factorDenominator: 1, scale: true, relaxType: relax, 
                        dontRelaxByFormulaTypedId: dontRelaxByFormulaTypedId, getConstraintDetailInfo: getConstraintDetailInfo, entity: entity, domainKeyConstraint: domainKeyConstraint, domainKeyNumerator: null, columnsNumerator: capacitySolverColumns,
                        resolveFactorNumerator: ResolveOneFactor);
                }
            }
            else
            {
                // Las capacidades como las fibras, solubles tal...
                // no se pueden optimizar como las capacidades normales de "como maximo 90%".
                // Porque estas capacidades es tasa de los componentes que quedan en la baquilla DEL TOTAL.
                // Es decir un soluble maximo 25% no solo limita los mono/di sino tmb el agua.
                // Para este tipo de capacidades se hace la resta de capacidad con los componentes en lugar de limitar solo el subtotal.
                   constraintResponse = AddConstraintToModel<WithConstraint>(subModel, mainEntity, mappedDimensionId,
                    $"{prefix}RC{entity.Id}{name}_MaxCap", false, null, nominalCapacity, factorNumerator: 1, factorDenominator: 1, scale: true, relaxType: relax, 
                    dontRelaxByFormulaTypedId: dontRelaxByFormulaTypedId,  getConstraintDetailInfo: getConstraintDetailInfo, entity: entity, domainKeyConstraint: domainKeyConstraint, domainKeyNumerator: null,
                    columnsNumerator: capacitySolverColumns,
                    resolveFactorNumerator : ResolveInvEvaporationFactorLowerLevels,
                    domainKeyDenominator: null,
                    columnsDenominator: solverColumns.Where(x => !x.IsSlack),// Constraint candidates
                    resolveFactorDenominator: ResolveInvEvaporationFactor,
                    includeEvapSlack: false,
                    restrictionSensitivity: null
                    );
            }
            // Only when unsolvability relaxation produced relax variables is a combined limit
            // added tying them to the relax columns.
            if (relax == RelaxType.BecauseUnsolvable && constraintResponse != null && constraintResponse.Relax.Any())
            {
                SolverTerm? term = null;
                // AbsoluteValueOrZero terms count positively and the rest negatively, and the
                // relax columns are subtracted, so the relaxation used by the cap cannot exceed
                // what the relax columns provide.
                constraintResponse.Relax.ForEach(cv => term += (cv.Item2 == RelaxType.AbsoluteValueOrZero ? 1D : -1D) * cv.Item1);
                relaxColumns!.ForEach(cv => term += -1D * cv);
                AddConstraint(subModel, $"{prefix}RC{entity.Id}{name}_MaxCap_RELAX", term <= 0D);
            }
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
        double stepValue, string name, string prefix, bool relative = false, string? domainKeyConstraint = null, Func<string>? getConstraintDetailInfo = null, 
        Dictionary<NorrorelTypedId, HashSet<(RelaxType, string)>>? dontRelaxByFormulaTypedId = null)
    {
        // A zero step means no rounding rule, so no integer variable is created.
        if (stepValue != 0D)
        {
            // Per-reference-nutrient price optimization cannot be combined with steps; the
            // sub-model is marked with an error and nothing is added.
            if (model.OptimizeMinPricePerRefNutr)
                subModel.Error = new TokenWithParameters(BestmixToken.ErrMsg_OptimizeMinPerRefNutrAndRoundingFactor);
            else
            {
            // The integer variable counts how many steps are taken; the quantity is forced to be
            // stepValue times this count.
            var integer = AddVariable(subModel, $"{prefix}RC{entity.Id}{name}_Step_int", 0, null, null, true);

                SolverTerm? term = null;
                // In these cases the step is already in solver units and is not scaled.
                if (entity.HasEvaporationTill || relative || !mainEntity.IsPercentual)
                { 
                        term = -stepValue * integer;
                }
                else // To increase capacity by 5 percent in the internal the step value is 1+0.05
                {
                    if (entity.IsPercentual && entity.HasAbsoluteComposition)
                    {
                        // If the formula is percentual multiply by total weight
                        stepValue *= entity.TotalWeight!
                            .Value;
                    }
                    else
                    {
                        // A step is scaled by the evaporation factor, e.g. 5 with factor 1.06
                        // becomes 5.3 solver units.
                        stepValue *= entity.OptimizationEvaporationFactor;
                    } // this must run in explicit step values because 1 your formulas increases by 5.3 you have to count this 0.3 evaporation factor and add it as absolute value kg2tons.
                    // Negative sign moves the step product to the left side so the constraint
                    // becomes quantity minus step times integer equal to zero.
                    term = -stepValue * integer;
                }
                // The quantity of the step columns is added, so the row reads quantity minus step
                // times integer.
                stepValueSolverColumns.ForEach(solverColumn =>
                    SolverTerm.Add(ref term, ResolveInvEvaporationFactorLowerLevels(solverColumn, ActualEntity(entity, mainEntity, solverColumn)) * solverColumn.SolverVariable));

                var relax = subModel.SubOptimal.Contains(SubOptimal.RelaxStepColumnConstraintIfNoSolutionFound)
                    ? RelaxType.RelaxImmutable_If_NoSolutionFound_Or_Target_Cost_LT_InputAdvanced
                    : RelaxType.No;

                // Lower and upper bounds are both zero, making this an equality on the step term.
                AddConstraintToModel<WithConstraint>(subModel, mainEntity, entity, mappedDimensionId, $"{prefix}{integer.Name}Step",
                    0, 0, stepValue, stepValue, relaxType: relax, dontRelaxByFormulaTypedId: dontRelaxByFormulaTypedId, getConstraintDetailInfo: getConstraintDetailInfo, domainKeyConstraint : domainKeyConstraint, term: term);
            }
        }
    }

    /// <summary>
    /// If mixing in evporation, the shall be mixed using the original...
    /// </summary>
    private static ICanOptimize ActualEntity(ICanOptimize entity, ICanOptimize mainEntity,
        SolverColumn solverColumn)
    {
        // When the column has no evaporation factor for this entity, a sibling clone with the same
        // origin that does have one is used instead.
        if (!solverColumn.EvaporationFactors.ContainsKey(entity.GetTypedId()))
        {
            // CloneFromId zero means the entity is itself the origin, so its own Id identifies the
            // clone family.
            var cloneFromId = entity.CloneFromId == 0 ? entity.Id : entity.CloneFromId;
            entity = mainEntity.Includes.FirstOrDefault(x =>
                         x != entity &&
                         (x.CloneFromId == 0 ? x.Id : x.CloneFromId) == cloneFromId &&
                         solverColumn.EvaporationFactors.ContainsKey(x.GetTypedId())) ??
                     entity;
        }

        // Falls back to the given entity when no matching clone exists.
        return entity;
    }
}
