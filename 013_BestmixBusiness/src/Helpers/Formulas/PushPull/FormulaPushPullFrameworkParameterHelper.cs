/*
 * Applies one push-pull command's parameter values to a formula's parameter values, linking each
 * taken value to the command through PushPullCommandId. ApplyPushPull first calls
 * ClearFrameworkValues, which unlinks earlier framework values according to the overwrite setting
 * and empties them. It then copies or links each pushed value and reruns expressions. Parameters
 * that the expressions change are flagged as overwritten when linked. The
 * IsFrameworkValueOverwritten flag decides whether a later clear keeps a value, and whether a
 * linked value pushed on again is re-linked to the new command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bestmix.Business.Calculation;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.PushPull;

namespace Bestmix.Business.Helpers.Formulas.PushPull;

internal static class FormulaPushPullFrameworkParameterHelper
{
    /// <summary>
    /// The parameter-id lists pair each id with its framework formula info and are read only when
    /// clearing "these framework values".
    /// </summary>
    public static void ApplyPushPull(
        this ParameterValueCollection parameterValues,
        Domain.Dtos.PushPullCommand command,
        FrameworkFormulaInfo commandFrameworkFormulaInfo,
        FormulaPushPullSettings settings,
        bool useRecipeVersions,
        ParameterCalculator parameterCalculator,
        List<ParameterValueFrameworkFormulaIdPair> targetParameterIdsWithFFIds,
        List<ParameterValueFrameworkFormulaIdPair> pushedParameterIdsWithFFIds
        )
    {
        ClearFrameworkValues(parameterValues, command, commandFrameworkFormulaInfo, settings, useRecipeVersions, targetParameterIdsWithFFIds, pushedParameterIdsWithFFIds);

        foreach (ParameterValue pushedParameterValue in command.ParameterValues)
        {
            // A parameter missing from the formula is added empty, so the check below treats it as
            // having no local value.
            ParameterValue targetParameterValue = parameterValues.FirstOrDefault(x => x.ParameterId == pushedParameterValue.ParameterId);

            if (targetParameterValue == null)
            {
                targetParameterValue = new ParameterValue(pushedParameterValue.ParameterId);
                parameterValues.Add(targetParameterValue);
            }

            // Values still linked after clearing are left untouched, and their expressions are not
            // recalculated.
            if (!targetParameterValue.PushPullCommandId.HasValue)
            {
                // The local-value test reads Value, while HasConstraintValue reads PersistedValue.
                if ((targetParameterValue.MaximumPersistedValue == null
                     && targetParameterValue.MinimumPersistedValue == null
                     && targetParameterValue.TargetPersistedValue == null
                     && targetParameterValue.Value == null)
                    || settings.OverwriteLocalValues)
                {
                    Map(targetParameterValue, pushedParameterValue); // overwrite any old values (for instance because they were just cleared)
                    // the LinkFrameworkConstraintIfNeeded must be before the CalculateExpressions as these rely on the relationships on the parametervalue
                    LinkFrameworkConstraintIfNeeded(command.Id, pushedParameterValue, targetParameterValue);
                }
                else
                {
                    // link the values anyway just to be able to keep track of where it comes from
                    LinkFrameworkConstraintIfNeeded(command.Id, pushedParameterValue, targetParameterValue, true); // we set the IsFrameworkValueOverwritten to true to make sure we don't clear the values after pushpull
                }

                List<int> parameterIdsAfterRecalculatingExpressions = null;
                // With no calculator the id list stays null and the update below returns at once.
                parameterCalculator?.CalculateExpressions(targetParameterValue.Parameter, out parameterIdsAfterRecalculatingExpressions);
                UpdateParameterValuesAffectedByExpressions(parameterIdsAfterRecalculatingExpressions, parameterValues);
            }
        }
    }

    /// <summary>
    /// Marks a linked parameter as overwritten when an expression changed it, so that clearing
    /// keeps its value.
    /// </summary>
    public static void UpdateParameterValuesAffectedByExpressions(List<int> parameterIdsAfterRecalculatingExpressions,
        ParameterValueCollection parameterValues)
    {
        if (parameterIdsAfterRecalculatingExpressions == null) return;

        foreach (var affectedParameterId in parameterIdsAfterRecalculatingExpressions)
        {
            // SingleOrDefault throws if two entries share the parameter id.
            var targetParameterValue =
                parameterValues.SingleOrDefault(x => x.ParameterId == affectedParameterId);

            if (targetParameterValue != null)
            {
                if (targetParameterValue.PushPullCommandId.HasValue)
                {
                    targetParameterValue.IsFrameworkValueOverwritten = true;
                }
            }
        }
    }
    
    /// <summary>
    /// With a null source, each of the four persisted values becomes null, which is how
    /// ClearFrameworkValues empties a value.
    /// </summary>
    public static void Map(ParameterValue target, ParameterValue source)
    {
        target.PersistedValue = source?.PersistedValue;
        target.TargetPersistedValue = source?.TargetPersistedValue;
        target.MaximumPersistedValue = source?.MaximumPersistedValue;
        target.MinimumPersistedValue = source?.MinimumPersistedValue;
    }

    /// <summary>
    /// Settings naming neither overwrite type leave the list empty, so nothing is cleared.
    /// </summary>
    private static void ClearFrameworkValues(
        ParameterValueCollection parameterValues,
        Domain.Dtos.PushPullCommand command,
        FrameworkFormulaInfo commandFrameworkFormulaInfo,
        FormulaPushPullSettings settings,
        bool useRecipeVersions,
        List<ParameterValueFrameworkFormulaIdPair> targetParameterIdsWithFFIds,
        List<ParameterValueFrameworkFormulaIdPair> pushedParameterIdsWithFFIds
        )
    {
        var targetParameterValuesThatMustBeCleared = new List<ParameterValue>();

        if (settings.OverwriteTypeName == BestmixPushPullOverwriteType.TheseFrameworkValues.Name)
        {
            // remove those linked to the same framework formula - or framework formula master if useRecipeVersions==true
            Func<ParameterValueFrameworkFormulaIdPair, bool> sameFrameworkFormulaInfoFilter = x =>
                !useRecipeVersions
                    ? x.FrameworkFormulaInfo?.FrameworkFormulaId == commandFrameworkFormulaInfo.FrameworkFormulaId
                    : x.FrameworkFormulaInfo?.FrameworkFormulaMasterGuid ==
                      commandFrameworkFormulaInfo.FrameworkFormulaMasterGuid;

            HashSet<int> parameterIdsToClear = targetParameterIdsWithFFIds.Where(sameFrameworkFormulaInfoFilter)
                .Select(x => x.ParameterId).ToHashSet();

            targetParameterValuesThatMustBeCleared = parameterValues.Where(x => parameterIdsToClear.Contains(x.ParameterId)).ToList();

            // Also clears targets whose pushed value is an overwritten, linked value from another
            // framework formula, so the pushed copy takes their place.
            foreach (ParameterValue pushedConstraint in command.ParameterValues)
            {
                // find the id of the pushed parameter and the id of its framework formula
                ParameterValueFrameworkFormulaIdPair pushedParameterIdPair =
                    pushedParameterIdsWithFFIds.SingleOrDefault(x => x.ParameterId == pushedConstraint.ParameterId);
                // Pushed parameters absent from the pushed id list are skipped.
                if (pushedParameterIdPair == null) continue;
                var framworkFormulaIdOfPushedParameter = pushedParameterIdPair.FrameworkFormulaInfo?.FrameworkFormulaId;
                var framworkFormulaMasterGuidOfPushedParameter =
                    pushedParameterIdPair.FrameworkFormulaInfo?.FrameworkFormulaMasterGuid;

                bool isFromAnotherFrameworkFormula =
                    !useRecipeVersions
                        ? framworkFormulaIdOfPushedParameter != commandFrameworkFormulaInfo.FrameworkFormulaId
                        : framworkFormulaMasterGuidOfPushedParameter != commandFrameworkFormulaInfo.FrameworkFormulaMasterGuid;

                // if someone wants to push an overwritten framework value from another framework formula push 
                // which has the same FFMId as the constraint located in cleared values - use the other framework formula push
                if (pushedConstraint.PushPullCommandId != null &&
                    isFromAnotherFrameworkFormula &&
                    pushedConstraint.IsFrameworkValueOverwritten)
                {
                    ParameterValue targetConstraint =
                        parameterValues.SingleOrDefault(x =>
                            x.ParameterId == pushedConstraint.ParameterId);

                    if (targetConstraint != null)
                    {
                        targetParameterValuesThatMustBeCleared.Add(targetConstraint);
                    }
                }
            }

        }
        else if (settings.OverwriteTypeName == BestmixPushPullOverwriteType.AllFrameworkValues.Name)
        {
            // Every linked value is cleared, whatever framework formula it came from.
            targetParameterValuesThatMustBeCleared =
                parameterValues.Where(x => x.PushPullCommandId != null)
                    .ToList();
        }

        // Entries can appear twice in the list; clearing again has no further effect.
        foreach (var constraint in targetParameterValuesThatMustBeCleared)
        {
            constraint.PushPullCommandId = null;
            // An overwritten value keeps its numbers and flag unless local values may be
            // overwritten, but it is still unlinked, so ApplyPushPull can process it again.
            if (!constraint.IsFrameworkValueOverwritten || settings.OverwriteLocalValues)
            {
                Map(constraint, null);
                constraint.IsFrameworkValueOverwritten = false;
            }
        }
    }

    private static void LinkFrameworkConstraintIfNeeded(
        int commandId,
        ParameterValue frameworkConstraint,
        ParameterValue targetConstraint, 
        bool altIsFrameworkValueOverwritten = false)
    {
        // Link only if there is a constraint.
        if (!HasConstraintValue(frameworkConstraint))
        {
            return;
        }
        
        // An overwritten pushed value takes this command's id. Otherwise the pushed value's own
        // link is kept, so a value passed on unchanged still points to the command that first set
        // it. For example, a pushed value linked to command 7 and pushed by command 9 links the
        // target to 7.
        var altPushpullCommandFrameworkFormulaId = frameworkConstraint.IsFrameworkValueOverwritten
            ? commandId
            : frameworkConstraint.PushPullCommandId.GetValueOrDefault(commandId);
        
        targetConstraint.PushPullCommandId = altPushpullCommandFrameworkFormulaId;
        // The other call path passes true, so a value whose local numbers were kept is not emptied
        // on the next clear.
        targetConstraint.IsFrameworkValueOverwritten = altIsFrameworkValueOverwritten;
    }

    
    /// <summary>
    /// True when any of the minimum, maximum, target or persisted value is set.
    /// </summary>
    private static bool HasConstraintValue(ParameterValue parameterValue)
    {
        bool hasMinimumValue = parameterValue.MinimumPersistedValue != null;
        bool hasMaximumValue = parameterValue.MaximumPersistedValue != null;
        bool hasTargetValue = parameterValue.TargetPersistedValue != null;
        bool hasValue = parameterValue.PersistedValue != null;

        return hasMinimumValue ||
               hasMaximumValue ||
               hasTargetValue || hasValue;
    }
}
