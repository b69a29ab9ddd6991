/*
 * Copies a push-pull command's nutrient constraints from a framework formula onto a formula's
 * constraint collection. ApplyPushPull works out the mode flags from the settings and first clears
 * framework-linked values through ClearFrameworkValues. It then finds or creates the matching
 * target for each pushed constraint and runs the generic push-pull logic once per selected mode.
 * It passes HasConstraintValue, LinkFrameworkConstraintIfNeeded and Map as callbacks; these handle
 * guaranteed min/max here and hand limits and min/max data to the generic helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Nutrients;
using Bestmix.Domain.Dtos.PushPull;
using Bestmix.Domain.Enums;

namespace Bestmix.Business.Helpers.Formulas.PushPull
{
    internal static class FormulaPushPullFrameworkAnalysisHelper
    {
        /// <summary>
        /// The two id-pair lists are used only by the clearing step, to tell which framework
        /// formula each target and pushed constraint value came from.
        /// </summary>
        public static void ApplyPushPull(this NutrientConstraintCollection nutrientConstraints,
            PushPullCommand command,
            FrameworkFormulaInfo commandFrameworkFormulaInfo,
            FormulaPushPullSettings settings,
            bool useRecipeVersions,
            List<NutrientConstraintFrameworkFormulaIdPair> targetNutrientConstraintIdsWithFFIds,
            List<NutrientConstraintFrameworkFormulaIdPair> pushedNutrientConstraintIdsWithFFIds)
        {
            // The result is a flag combination, so several of the three blocks below can run for
            // the same pushed constraint, in the order Limits, MinMax, MinMaxGuaranteed.
            var pushPullMode = settings.SetAnalysisLimits.DeterminePushPullMode(settings.SetAnalysisMinMax, settings.SetAnalysisMinMaxGuaranteed);

            // Clearing runs before anything is mapped. With AllFrameworkValues it selects every
            // constraint that has a command id, so running it afterwards would also clear
            // guaranteed values that LinkFrameworkConstraintIfNeeded has just linked.
            ClearFrameworkValues(nutrientConstraints, command.NutrientConstraints, commandFrameworkFormulaInfo, settings, targetNutrientConstraintIdsWithFFIds, pushedNutrientConstraintIdsWithFFIds, pushPullMode, useRecipeVersions);

            foreach (var pushedConstraint in command.NutrientConstraints)
            {
                // A target matches on both nutrient id and constraint type name; if several match,
                // only the first one receives the pushed values.
                var targetConstraint = nutrientConstraints.FirstOrDefault(x => x.NutrientId == pushedConstraint.NutrientId && x.ConstraintTypeName == pushedConstraint.ConstraintTypeName);
                if (targetConstraint == null)
                {
                    // A missing target is created with Use set and no bounds and added to the
                    // collection, so the push logic always has a constraint to write into.
                    targetConstraint = new NutrientConstraint
                    {
                        NutrientId = pushedConstraint.NutrientId,
                        ConstraintTypeName = pushedConstraint.ConstraintTypeName,
                        Use = true
                    };
                    nutrientConstraints.Add(targetConstraint);
                }

                if (pushPullMode.HasFlag(FormulaPushPullMode.Limits))
                {
                    // Each call passes the target's current bounds and command id for that one
                    // mode, together with this command's id.
                    FormulaPushPullFrameworkGenericLogicHelper.ExecutePushPullLogic(targetConstraint, targetConstraint.LowerLimit, targetConstraint.UpperLimit, pushedConstraint, targetConstraint.LimitsCommandId, settings.OverwriteLocalValues,
                        command.Id, FormulaPushPullMode.Limits, HasConstraintValue, LinkFrameworkConstraintIfNeeded, Map);
                }

                if (pushPullMode.HasFlag(FormulaPushPullMode.MinMax))
                {
                    FormulaPushPullFrameworkGenericLogicHelper.ExecutePushPullLogic(targetConstraint, targetConstraint.Minimum, targetConstraint.Maximum, pushedConstraint, targetConstraint.MinMaxCommandId, settings.OverwriteLocalValues,
                        command.Id, FormulaPushPullMode.MinMax, HasConstraintValue, LinkFrameworkConstraintIfNeeded, Map);
                }

                if (pushPullMode.HasFlag(FormulaPushPullMode.MinMaxGuaranteed))
                {
                    FormulaPushPullFrameworkGenericLogicHelper.ExecutePushPullLogic(targetConstraint, targetConstraint.MinimumGuaranteed, targetConstraint.MaximumGuaranteed, pushedConstraint, targetConstraint.MinMaxGuaranteedCommandId, settings.OverwriteLocalValues,
                        command.Id, FormulaPushPullMode.MinMaxGuaranteed, HasConstraintValue, LinkFrameworkConstraintIfNeeded, Map);
                }
            }
        }

        /// <summary>
        /// The target must be a non-null NutrientConstraint. A null source writes null into every
        /// selected field, so Map(constraint, null, MinMaxGuaranteed) empties both guaranteed
        /// bounds; ClearFrameworkValues relies on this.
        /// </summary>
        public static void Map(object? targetObject, object? sourceObject, FormulaPushPullMode pushPullMode)
        {
            var target = (NutrientConstraint)targetObject!;
            var source = (NutrientConstraint?)sourceObject;

            if (pushPullMode.HasFlag(FormulaPushPullMode.MinMaxGuaranteed))
            {
                target.MinimumGuaranteed = source?.MinimumGuaranteed;
                target.MaximumGuaranteed = source?.MaximumGuaranteed;
            }

            // Limits and min/max fields are not touched here; they are mapped only through the
            // generic helper.
            if (pushPullMode.HasGenericDataSelected())
            {
                FormulaPushPullFrameworkGenericLogicHelper.Map(target, source, pushPullMode);
            }
        }

        /// <summary>
        /// For guaranteed values the target takes the framework constraint's own command id only
        /// when that value was not overwritten there and the id is set. For example, a stored id of
        /// 7 with no overwrite links the target to 7, while an overwritten value or a null id links
        /// it to the current command id, such as 12.
        /// </summary>
        private static void LinkFrameworkConstraintIfNeeded(int commandId, object? frameworkConstraintObject, object? targetConstraintObject, FormulaPushPullMode pushPullMode, bool altIsFrameworkValueOverwritten)
        {
            var frameworkConstraint = (NutrientConstraint)frameworkConstraintObject!;
            var targetConstraint = (NutrientConstraint)targetConstraintObject!;

            if (pushPullMode.HasFlag(FormulaPushPullMode.MinMaxGuaranteed))
            {
                var cmdId = frameworkConstraint.IsMinMaxGuaranteedFrameworkValueOverwritten ? commandId : frameworkConstraint.MinMaxGuaranteedCommandId ?? commandId;

                targetConstraint.MinMaxGuaranteedCommandId = cmdId;
                // The overwrite flag is copied as given by the caller and is not derived from
                // either constraint.
                targetConstraint.IsMinMaxGuaranteedFrameworkValueOverwritten = altIsFrameworkValueOverwritten;
            }

            if (pushPullMode.HasGenericDataSelected())
            {
                FormulaPushPullFrameworkGenericLogicHelper.LinkFrameworkConstraintIfNeeded(commandId, frameworkConstraint, targetConstraint, pushPullMode, altIsFrameworkValueOverwritten);
            }
        }

        private static bool HasConstraintValue(object? constraintObject, FormulaPushPullMode pushPullMode)
        {
            var constraint = (NutrientConstraint)constraintObject!;

            // Both bounds are read every time, but they count only when the guaranteed flag is
            // selected.
            var hasMin = constraint.MinimumGuaranteed.HasValue;
            var hasMax = constraint.MaximumGuaranteed.HasValue;
            var hasValue = false;

            if (pushPullMode.HasFlag(FormulaPushPullMode.MinMaxGuaranteed))
            {
                // A single guaranteed bound is enough; results for the different modes are OR-ed,
                // so any selected mode with a value makes the constraint count as having one.
                hasValue |= hasMin
                            || hasMax;
            }

            if (pushPullMode.HasGenericDataSelected())
            {
                hasValue |= FormulaPushPullFrameworkGenericLogicHelper.HasConstraintValue(constraint, pushPullMode);
            }

            return hasValue;
        }

        /// <summary>
        /// Collects target constraints whose framework values must be reset, one list per mode,
        /// then resets them. Any overwrite type other than the two handled below leaves every list
        /// empty, so nothing is cleared.
        /// </summary>
        private static void ClearFrameworkValues(
            BlobValueCollection<NutrientConstraint> nutrientConstraints,
            BlobValueCollection<NutrientConstraint> commandConstraintCollection,
            FrameworkFormulaInfo commandFrameworkFormulaInfo,
            FormulaPushPullSettings settings,
            List<NutrientConstraintFrameworkFormulaIdPair> targetNutrientConstraintIdsWithFFIds,
            List<NutrientConstraintFrameworkFormulaIdPair> pushedNutrientConstraintIdsWithFFIds,
            FormulaPushPullMode pushPullMode,
            bool useRecipeVersions)
    {
        // Lists start empty so that modes which are not selected clear nothing.
        List<NutrientConstraint>
            constraintsToClearLimits = new(),
            constraintsToClearMinMax = [],
            constraintsToClearMinMaxGuaranteed = [];

        // Local Helper: Filter actual collection logic
        List<NutrientConstraint> GetOwnedCollection(Func<NutrientConstraintFrameworkFormulaIdPair, FrameworkFormulaInfo?> frameworkFormulaInfoFactory)
        {
            bool FilterOutId(NutrientConstraintFrameworkFormulaIdPair x)
            {
                // With recipe versions the framework formula is compared by master GUID, otherwise
                // by framework formula id. A pair whose info for that mode is null makes the
                // comparison evaluate to false.
                return useRecipeVersions ? frameworkFormulaInfoFactory(x)?.FrameworkFormulaMasterGuid == commandFrameworkFormulaInfo.FrameworkFormulaMasterGuid : frameworkFormulaInfoFactory(x)?.FrameworkFormulaId == commandFrameworkFormulaInfo.FrameworkFormulaId;
            }

            var constraintIdsToClear = targetNutrientConstraintIdsWithFFIds
                .Where(FilterOutId)
                .Select(x => x.ConstraintTypedId)
                .ToHashSet();

            // The selected pairs are matched to targets by NutrientTypedId, so each target value
            // owned by the command's framework formula is chosen.
            return nutrientConstraints.Where(x => constraintIdsToClear.Contains(x.NutrientTypedId)).ToList();
        }

        void ClearIfNeeded(int? commandId, FrameworkFormulaInfo? pushedConstraintFFInfo, bool isFrameworkValueOverwritten, NutrientTypedId nutrientTypedId, List<NutrientConstraint> constraintsToClear)
        {
            // This is true when the pushed value came from a framework formula other than the
            // command's, compared by master GUID or id in the same way as above.
            var isOtherFrameworkFormula = useRecipeVersions
                ? pushedConstraintFFInfo?.FrameworkFormulaMasterGuid != commandFrameworkFormulaInfo.FrameworkFormulaMasterGuid
                : pushedConstraintFFInfo?.FrameworkFormulaId != commandFrameworkFormulaInfo.FrameworkFormulaId;

            // A value is also cleared when the pushed constraint carries a command id from another
            // framework formula and its framework value was overwritten. Such a target may already
            // be in the list from GetOwnedCollection.
            if (commandId.HasValue && isOtherFrameworkFormula && isFrameworkValueOverwritten)
            {
                // SingleOrDefault throws if more than one target shares the NutrientTypedId.
                var constraint = nutrientConstraints.SingleOrDefault(x => x.NutrientTypedId == nutrientTypedId);
                if (constraint != null)
                    constraintsToClear.Add(constraint);
            }
        }

        // Determine which constraint collections to clear depending on mode
        if (settings.OverwriteTypeName == BestmixPushPullOverwriteType.TheseFrameworkValues.Name)
        {
            if (pushPullMode.HasFlag(FormulaPushPullMode.Limits))
                constraintsToClearLimits = GetOwnedCollection(x => x.LimitsFrameworkFormulaInfo!);

            if (pushPullMode.HasFlag(FormulaPushPullMode.MinMax))
                constraintsToClearMinMax = GetOwnedCollection(x => x.MinMaxFrameworkFormulaInfo!);

            if (pushPullMode.HasFlag(FormulaPushPullMode.MinMaxGuaranteed))
                constraintsToClearMinMaxGuaranteed = GetOwnedCollection(x => x.MinMaxGuaranteedFrameworkFormulaInfo!);

            foreach (var pushedConstraint in commandConstraintCollection)
            {
                var pushedFfIdPair = pushedNutrientConstraintIdsWithFFIds.SingleOrDefault(x => x.ConstraintTypedId == pushedConstraint.NutrientTypedId);
                // A pushed constraint with no id pair has no known origin and adds nothing to
                // clear.
                if (pushedFfIdPair == null) continue;

                if (pushPullMode.HasFlag(FormulaPushPullMode.Limits))
                {
                    ClearIfNeeded(pushedConstraint.LimitsCommandId, pushedFfIdPair.LimitsFrameworkFormulaInfo, pushedConstraint.IsLimitsFrameworkValueOverwritten, pushedConstraint.NutrientTypedId, constraintsToClearLimits);
                }

                if (pushPullMode.HasFlag(FormulaPushPullMode.MinMax))
                {
                    ClearIfNeeded(pushedConstraint.MinMaxCommandId, pushedFfIdPair.MinMaxFrameworkFormulaInfo, pushedConstraint.IsMinMaxFrameworkValueOverwritten, pushedConstraint.NutrientTypedId, constraintsToClearMinMax);
                }

                if (pushPullMode.HasFlag(FormulaPushPullMode.MinMaxGuaranteed))
                {
                    ClearIfNeeded(pushedConstraint.MinMaxGuaranteedCommandId, pushedFfIdPair.MinMaxGuaranteedFrameworkFormulaInfo, pushedConstraint.IsMinMaxGuaranteedFrameworkValueOverwritten, pushedConstraint.NutrientTypedId, constraintsToClearMinMaxGuaranteed);
                }
            }
        }
        else if (settings.OverwriteTypeName == BestmixPushPullOverwriteType.AllFrameworkValues.Name)
        {
            if (pushPullMode.HasFlag(FormulaPushPullMode.Limits))
                constraintsToClearLimits = nutrientConstraints.Where(x => x.LimitsCommandId != null).ToList();

            if (pushPullMode.HasFlag(FormulaPushPullMode.MinMax))
                constraintsToClearMinMax = nutrientConstraints.Where(x => x.MinMaxCommandId != null).ToList();

            if (pushPullMode.HasFlag(FormulaPushPullMode.MinMaxGuaranteed))
                constraintsToClearMinMaxGuaranteed = nutrientConstraints.Where(x => x.MinMaxGuaranteedCommandId != null).ToList();
        }

        // Execute generic clean-ups
        FormulaPushPullFrameworkGenericLogicHelper.ClearFrameworkValues(constraintsToClearLimits, constraintsToClearMinMax, settings.OverwriteLocalValues);

        // Guaranteed values are not handled by the generic helper, so they are reset here
        foreach (var constraint in constraintsToClearMinMaxGuaranteed)
        {
            // The link is always removed, even when the local value is kept below.
            constraint.MinMaxGuaranteedCommandId = null;

            // A value overwritten locally keeps its bounds and its overwrite flag unless the
            // settings allow local values to be overwritten.
            if (constraint.IsMinMaxGuaranteedFrameworkValueOverwritten && !settings.OverwriteLocalValues)
                continue;

            // A null source empties both guaranteed bounds, and the overwrite flag is then reset.
            Map(constraint, null, FormulaPushPullMode.MinMaxGuaranteed);
            constraint.IsMinMaxGuaranteedFrameworkValueOverwritten = false;
        }
    }
}
}
