/*
 * Applies a push/pull command to a target formula and removes command links from the formula's
 * constraint collections. ExecutePushPullCommand sends the material, analysis and parameter
 * collections to their own helpers, each switched on by settings, and then marks the recipe as
 * holding push/pull data. HasPushPullData tells whether any row still carries a command id. The
 * ClearFrameworkReferences overloads reuse the generic limits/min-max clearing and add the
 * guaranteed min/max ids for nutrients and the single command id for parameters. Each overload
 * returns whether anything was linked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Exceptions;
using Bestmix.Business.Calculation;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.PushPull;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;

using Bestmix.Domain.Enums;
using static Bestmix.Domain.DomainObjects.Formulas.Formula;
namespace Bestmix.Business.Helpers.Formulas.PushPull;

public static class FormulaPushPullFrameworkHelper
{
    /// <summary>
    /// The command id must be positive because it is written onto target rows as their link. The
    /// ffid collections may be null and are passed on as null. The Recipe check comes after all
    /// collections have been processed, so a non-recipe target throws only once the helpers have
    /// already run.
    /// </summary>
    public static void ExecutePushPullCommand(this Formula targetFormula,
        PushPullCommand command,
        FrameworkFormulaInfo commandFrameworkFormulaInfo,
        FormulaPushPullSettings settings,
        ParameterCalculator parameterCalculator,
        ConstraintFFIdPairCollections ffidsForPushedConstraints,
        ConstraintFFIdPairCollections ffidsForTargetConstraints,
        bool useRecipeVersions,
        string reasonForChange = null)
    {
        Ensure.That((command.Id > 0), "We need a valid command id in order to correctly update the target formula.");

        if (settings.SetCompositionConstraints)
        {
            // Computed once and shared by AddMissingMaterials and the material-constraint pass.
            // The consolidated and external passes use the overload that does not take it.
            var activeProductIdByProductMasterId = FormulaPushPullFrameworkCompositionHelper.GetActiveProductIdByProductMasterId(targetFormula);
            if (settings.AddMissingMaterials)
            {
                // Runs before ApplyPushPull on the same MaterialConstraints collection.
                FormulaPushPullFrameworkCompositionHelper.AddMissingMaterials(targetFormula.MaterialConstraints, command, activeProductIdByProductMasterId);
            }
            FormulaPushPullFrameworkCompositionHelper.ApplyPushPull(targetFormula.MaterialConstraints, command, commandFrameworkFormulaInfo, settings, useRecipeVersions, activeProductIdByProductMasterId, ffidsForTargetConstraints?.MaterialConstraintIdsWithFFIds, ffidsForPushedConstraints?.MaterialConstraintIdsWithFFIds);
            FormulaPushPullFrameworkCompositionHelper.ApplyPushPull(targetFormula.ConsolidatedMaterialConstraints, command, commandFrameworkFormulaInfo, settings, useRecipeVersions, ffidsForTargetConstraints?.ConsolidatedMaterialConstraintIdsWithFFIds, ffidsForPushedConstraints?.ConsolidatedMaterialConstraintIdsWithFFIds);
            FormulaPushPullFrameworkCompositionHelper.ApplyPushPull(targetFormula.ExternalMaterialConstraints, command, commandFrameworkFormulaInfo, settings, useRecipeVersions, ffidsForTargetConstraints?.ExternalMaterialConstraintIdsWithFFIds, ffidsForPushedConstraints?.ExternalMaterialConstraintIdsWithFFIds);
        }

        if (settings.SetAnalysisConstraints)
        {
            FormulaPushPullFrameworkAnalysisHelper.ApplyPushPull(targetFormula.NutrientConstraints, command, commandFrameworkFormulaInfo, settings, useRecipeVersions, ffidsForTargetConstraints?.NutrientConstraintIdsWithFFIds, ffidsForPushedConstraints?.NutrientConstraintIdsWithFFIds);
        }

        if (settings.SetParameters)
        {
            FormulaPushPullFrameworkParameterHelper.ApplyPushPull(targetFormula.ParameterValues, command, commandFrameworkFormulaInfo, settings, useRecipeVersions, parameterCalculator, ffidsForTargetConstraints?.ParameterIdsWithFrameworkFormulaIds, ffidsForPushedConstraints?.ParameterIdsWithFrameworkFormulaIds);
        }
        
        if (targetFormula is not Recipe targetRecipe)
            throw new ArgumentException();
        
        targetRecipe.ReasonForChange = reasonForChange;
        targetRecipe.HasPushPullData = true;
    }
    
    /// <summary>
    /// Counts only non-null command ids, whatever the overwritten flags say. Nutrient rows also
    /// count the guaranteed min/max id, and parameter values have a single id.
    /// </summary>
    public static bool HasPushPullData(Formula formula)
    {
        
        bool hasMaterialConstraintPushPullData = formula.MaterialConstraints.Any(x =>
            x.LimitsCommandId != null || x.MinMaxCommandId != null
        );

        bool hasConsolidatedMaterialConstraintPushPullData = formula.ConsolidatedMaterialConstraints.Any(x =>
            x.LimitsCommandId != null || x.MinMaxCommandId != null
        );

        bool hasExternalMaterialConstraintPushPullData = formula.ExternalMaterialConstraints.Any(x =>
            x.LimitsCommandId != null || x.MinMaxCommandId != null
        );

        bool hasNutrientConstraintPushPullData = formula.NutrientConstraints.Any(x =>
            x.LimitsCommandId != null || x.MinMaxCommandId != null || x.MinMaxGuaranteedCommandId != null
        );
        
        bool hasParametersPushPullData = formula.ParameterValues.Any(x =>
            x.PushPullCommandId != null
        );

        return hasMaterialConstraintPushPullData || hasConsolidatedMaterialConstraintPushPullData
               || hasExternalMaterialConstraintPushPullData || hasNutrientConstraintPushPullData 
               || hasParametersPushPullData;
    }

    /// <summary>
    /// Entry point for the material-type collections, which need only the Limits and MinMax
    /// clearing.
    /// </summary>
    public static bool ClearFrameworkReferences<T>(BlobValueCollection<T> constraintCollection, int? commandId = null, bool canRemoveFrameworkValues = false)
        where T : BlobValue, IHasPushPullFrameworkMaterialConstraintValue, new()
    {
        var removeLimitCount = FormulaPushPullFrameworkGenericLogicHelper.ClearFrameworkReferences(constraintCollection, commandId, canRemoveFrameworkValues);
        return removeLimitCount;
    }
    
    /// <summary>
    /// Nutrients have a third group, guaranteed min/max, which gets the same keep-or-wipe rule
    /// after the generic pass. Example: if only a guaranteed id matches, the generic pass returns
    /// false, remove.Count is 1, and the result is true.
    /// </summary>
    public static bool ClearFrameworkReferences(NutrientConstraintCollection constraintCollection, int? commandId = null, bool canRemoveFrameworkValues = false)
    {
        var removeConstraintCount = FormulaPushPullFrameworkGenericLogicHelper.ClearFrameworkReferences(constraintCollection, commandId, canRemoveFrameworkValues);
        
        // ToList fixes the matching rows before MinMaxGuaranteedCommandId is cleared inside the
        // loop.
        var remove = constraintCollection.Where(x => commandId == null ? x.MinMaxGuaranteedCommandId != null : x.MinMaxGuaranteedCommandId == commandId).ToList();
        foreach (var pushPullConstraint in remove)
        {
            if (canRemoveFrameworkValues && !pushPullConstraint.IsMinMaxGuaranteedFrameworkValueOverwritten)
            {
                FormulaPushPullFrameworkAnalysisHelper.Map(pushPullConstraint, null, FormulaPushPullMode.MinMaxGuaranteed);
                pushPullConstraint.MinMaxGuaranteedCommandId = null;
            }
            else
            {
                // just set the id as empty so that the same row on another command are not removed
                pushPullConstraint.MinMaxGuaranteedCommandId = null;
                pushPullConstraint.IsMinMaxGuaranteedFrameworkValueOverwritten = false;
            }
        }
        removeConstraintCount |= remove.Count > 0;
        return removeConstraintCount;
    }

    /// <summary>
    /// Parameters carry one command id and one overwritten flag instead of separate limits and
    /// min/max groups. A null commandId selects every linked value.
    /// </summary>
    public static bool ClearFrameworkReferences(ParameterValueCollection parameterValues, int? commandId = null, bool canRemoveFrameworkValues = false)
    {
        var remove = parameterValues.Where(x => commandId == null ? x.PushPullCommandId != null : x.PushPullCommandId == commandId).ToList();
        foreach (var pushPullConstraint in remove)
        {
            if (canRemoveFrameworkValues && !pushPullConstraint.IsFrameworkValueOverwritten)
            {
                // The parameter helper's Map is called with a null source, the same way the
                // constraint Map is used to empty the linked values.
                FormulaPushPullFrameworkParameterHelper.Map(pushPullConstraint, null);
                pushPullConstraint.PushPullCommandId = null;
            }
            else
            {
                // just set the id as empty so that the same row on another command are not removed
                pushPullConstraint.PushPullCommandId = null;
                pushPullConstraint.IsFrameworkValueOverwritten = false;
            }
            
        }
        var anyChanges = remove.Count > 0;
        return anyChanges;
    }
    
    public static void UpdateParameterValuesAffectedByExpressions(List<int> parameterIdsAfterRecalculatingExpressions, ParameterValueCollection parameterValues)
    {
        FormulaPushPullFrameworkParameterHelper.UpdateParameterValuesAffectedByExpressions(parameterIdsAfterRecalculatingExpressions, parameterValues);
    }
}
