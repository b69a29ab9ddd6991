/*
 * Builds the solver constraints for the nutrient rules of one formula entity. The filtered
 * nutrient constraints are merged with optional swing constraints for on-product values, and each
 * gets minimum and maximum bounds, optionally widened from a target by an allowed deviation. Each
 * constraint is then passed to CreateNutrientConstraint. The first failure stops the loop and
 * returns false. When restart dictionaries are given, each created constraint's response and any
 * swing bounds are stored under a key of formula id, nutrient id and constraint type.
 */
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Swing.Constraints;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Reporting;
using Microsoft.CodeAnalysis.Scripting;

namespace Bestmix.Business.Solver;

public sealed partial class Optimizer
{
    /// <summary>
    /// Returns true only if every remaining constraint was created. The reassignment below builds a
    /// new list, so later additions never reach the caller's list.
    /// </summary>
    private bool CreateNutrientConstraints<T>(SolverSubModel subModel, List<SolverColumn> solverColumns,
        ICanOptimize mainEntity, ICanOptimize entity, int? mappedDimensionId,
        IList<NutrientConstraint> nutrientConstraints, List<SwingNutrientConstraint>? swingNutrientConstraints,
        string prefix, string name, bool relative, SubOptimal subOptimal,
        Func<string, RelaxType> relaxTypeFunc,
        Dictionary<NorrorelTypedId, HashSet<(RelaxType Type, string Token)>> dontRelaxByFormulaTypedId,
        double? allowedDeviation,
        ConcurrentDictionary<RestartLocalNutrientKey, RestartLocalNutrientData>? restartLocalNutrientDatas = null,
        ConcurrentDictionary<RestartLocalNutrientKey, RestartLocalSwingData>? restartLocalNutrientSwingDatas = null)
        where T : NutrientWithConstraint, new()
    {
        var formulaTypedId = entity.GetTypedId();
        // ToDictionary throws if two swing constraints share a NutrientId.
        var swingNutrientConstraintsByNutrientId = swingNutrientConstraints?.ToDictionary(x => x.NutrientId);
        
        if (swingNutrientConstraintsByNutrientId != null)
        {
            // Swing entries for nutrients whose own constraint is switched off are dropped, so the
            // block below will not re-add them.
            nutrientConstraints.Where(x => !x.Use && swingNutrientConstraintsByNutrientId.ContainsKey(x.NutrientId))
                .ForEach(x => swingNutrientConstraintsByNutrientId.Remove(x.NutrientId));
        }
        
        var isAbsolute = !entity.IsPercentual;
        
        // Because && binds tighter than ||, a used constraint with a target is kept whenever a
        // deviation is given, even if it is Absolute on a percentual entity or has no limits.
        nutrientConstraints = nutrientConstraints.Where(x =>
            (isAbsolute || x.ConstraintTypeName != BestmixFormulaNutrientValueType.Absolute.Name) &&
            _hasMinMaxLowerUpperLimit.HasRestriction(x) || (x.Use && allowedDeviation != null && x.Target != null))
            .ToList();
        
        if (swingNutrientConstraintsByNutrientId != null)
        {
            // Every swing nutrient without an on-product constraint gets a new used on-product
            // constraint with no limits of its own, so its bounds come only from the swing values.
            var nutrientIdsToAdd = swingNutrientConstraintsByNutrientId.Keys.Except(nutrientConstraints
                .Where(x => x.ConstraintTypeName == BestmixFormulaNutrientValueType.OnProduct.Name)
                .Select(x => x.NutrientId));

            nutrientConstraints.AddRange(nutrientIdsToAdd.Select(x => new NutrientConstraint
            {
                NutrientId = x, Use = true,
                ConstraintTypeName = BestmixFormulaNutrientValueType.OnProduct.Name
            }));
        }

        foreach (var nutrientConstraint in nutrientConstraints)
        {
            var nutrientId = nutrientConstraint.NutrientId;

            // A dry matter constraint cannot be combined with an evaporation-till value, and
            // moisture cannot be combined with evaporation-till at all; either case sets the
            // sub-model error and aborts.
            if (nutrientId == _nutrientDryMatterId && entity.HasEvaporationTill && entity.EvaporationTill != null)
            {
                subModel.Error =
                    new TokenWithParameters(BestmixToken.ErrMsg_OptimizeDryMatterEvaporationTillError);
                return false;
            }

            if (nutrientId == _nutrientMoistureId && entity.HasEvaporationTill)
            {
                subModel.Error =
                    new TokenWithParameters(BestmixToken.ErrMsg_OptimizeMoistureEvaporationTillError);
                return false;
            }

            double? allowedMinimum = null;
            double? allowedMaximum = null;

            // For target 10 and deviation 0.1 this yields 9 and 11. For target -10, sign is -1,
            // giving -11 and -9, so the minimum stays the lower value. For target 0 both bounds
            // are 0.
            if (allowedDeviation != null && nutrientConstraint.Target != null)
            {
                var target = nutrientConstraint.Target.Value;
                var sign = Math.Sign(target);
                allowedMinimum = target * (1 - allowedDeviation * sign);
                allowedMaximum = target * (1 + allowedDeviation * sign);
            }
            
            var restartLocalNutrientKey = default(RestartLocalNutrientKey);
            RestartLocalNutrientData? restartLocalNutrientData = null;
            RestartLocalSwingData? restartLocalSwingData = null;
            
            // The deviation bounds are passed to the helper together with the constraint's own
            // limits to get the effective minimum and maximum.
            var nutrientConstraintMinimum =_hasMinMaxLowerUpperLimit.ActualMinimum(nutrientConstraint, allowedMinimum);
            var nutrientConstraintMaximum = _hasMinMaxLowerUpperLimit.ActualMaximum(nutrientConstraint, allowedMaximum);

            // Restart data is prepared only when the caller supplies the dictionary; otherwise the
            // key stays default and nothing is recorded.
            if (restartLocalNutrientDatas != null)
            {
                restartLocalNutrientKey = new RestartLocalNutrientKey(formulaTypedId, nutrientConstraint.NutrientId, nutrientConstraint.ConstraintTypeName);
                restartLocalNutrientData= new RestartLocalNutrientData(1);
            }
            
            if (swingNutrientConstraintsByNutrientId != null &&
                nutrientConstraint.ConstraintTypeName == BestmixFormulaNutrientValueType.OnProduct.Name)
            {
                var swingNutrientConstraint =
                    swingNutrientConstraintsByNutrientId.GetValueForKey(nutrientConstraint.NutrientId);

                if (swingNutrientConstraint != null)
                {
                    // Swing bounds are recorded for restart only when both restart dictionaries
                    // are active and the swing constraint has at least one bound.
                    if (restartLocalNutrientSwingDatas != null && restartLocalNutrientData != null)
                    {
                        if (swingNutrientConstraint.Minimum != null || swingNutrientConstraint.Maximum != null)
                        {
                            restartLocalSwingData = new RestartLocalSwingData(swingNutrientConstraint.Minimum, swingNutrientConstraint.Maximum);
                        }
                    }
                    
                    // The swing bounds are folded into the bounds already derived above, not used
                    // in their place.
                    nutrientConstraintMinimum =
                        _hasMinMaxLowerUpperLimit.ActualMinimum(nutrientConstraintMinimum,
                            swingNutrientConstraint.Minimum);
                    
                    nutrientConstraintMaximum =
                        _hasMinMaxLowerUpperLimit.ActualMaximum(nutrientConstraintMaximum,
                            swingNutrientConstraint.Maximum);
                }
            }
            
            // SubOptimal is passed on only for constraints that set their own SubOptimal flag; all
            // others get SubOptimal.Off.
            var (succeeded, constraintResponse) = CreateNutrientConstraint<T>(subModel, solverColumns, mainEntity, entity,
                mappedDimensionId,
                nutrientConstraint, nutrientConstraintMinimum,
                nutrientConstraintMaximum, prefix,
                name, relative, nutrientConstraint.SubOptimal ? subOptimal : SubOptimal.Off,
                relaxTypeFunc, dontRelaxByFormulaTypedId, nutrientConstraint);
            
            if (!succeeded)
            {
                return false;
            }

            // A response is stored only if one came back. TryAdd keeps the first entry when a key
            // already exists.
            if (constraintResponse != null && restartLocalNutrientData != null)
            {
                restartLocalNutrientData.ConstraintResponse = constraintResponse;
                // The null-forgiving operators hold because restartLocalNutrientData is set only
                // when this dictionary was supplied, and restartLocalSwingData only when the swing
                // dictionary was too.
                restartLocalNutrientDatas!.TryAdd(restartLocalNutrientKey, restartLocalNutrientData);
                
                if (restartLocalSwingData != null)
                {
                    restartLocalNutrientSwingDatas!.TryAdd(restartLocalNutrientKey, restartLocalSwingData);
                }
            }
        }

        return true;
    }
}
