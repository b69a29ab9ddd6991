/*
 * Copies min/max and lower/upper limit values from a pushed framework constraint into a target
 * constraint, records which command supplied them, and later removes those links again.
 * ExecutePushPullLogic takes the value check, the linking step and the mapping step as delegates,
 * and HasConstraintValue, LinkFrameworkConstraintIfNeeded and Map are versions of those steps that
 * test the Limits and MinMax flags one at a time. The Is…FrameworkValueOverwritten flags mark a
 * row whose local values were kept instead of replaced. The clearing methods wipe values only on
 * rows without that flag, unless the caller asks to overwrite or remove them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Enums;

namespace Bestmix.Business.Helpers.Formulas.PushPull;

internal static class FormulaPushPullFrameworkGenericLogicHelper
{
    /// <summary>
    /// Does nothing if the target is already tied to a command or if the pushed constraint has no
    /// value for the mode. If the target has a local value and overwriteLocalValues is false, the
    /// target is only linked and flagged as overwritten, so it keeps its own numbers. Otherwise its
    /// values are replaced and it is linked unflagged. Example: targetConstraintValue1 = 5 with
    /// overwrite false gives a link with the flag set to true and no mapping.
    /// </summary>
    public static void ExecutePushPullLogic(
        IHasPushPullFrameworkConstraint targetConstraint,
        double? targetConstraintValue1, double? targetConstraintValue2,
        IHasPushPullFrameworkConstraint pushedConstraint,
        int? existingCommandId, bool overwriteLocalValues,
        int commandId,
        FormulaPushPullMode pushPullMode,
        Func<object, FormulaPushPullMode, bool> hasConstraintValue,
        Action<int, object, object, FormulaPushPullMode, bool> linkFrameworkConstraintIfNeeded,
        Action<object, object, FormulaPushPullMode> map)
    {
        if (existingCommandId != null || !hasConstraintValue(pushedConstraint, pushPullMode))
            return;

        if ((targetConstraintValue1 != null || targetConstraintValue2 != null) && !overwriteLocalValues)
        {
            linkFrameworkConstraintIfNeeded(commandId, pushedConstraint, targetConstraint, pushPullMode, true);
        }
        else
        {
            OverwriteTargetConstraint(pushedConstraint, targetConstraint, pushPullMode, map);
            linkFrameworkConstraintIfNeeded(commandId, pushedConstraint, targetConstraint, pushPullMode, false);
        }
    }

    /// <summary>
    /// The map delegate gets the target first and the source second, the same order Map uses. The
    /// type name is copied directly because map only handles the numeric values.
    /// </summary>
    public static void OverwriteTargetConstraint(
        IHasPushPullFrameworkConstraint frameworkConstraint,
        IHasPushPullFrameworkConstraint targetconstraint,
        FormulaPushPullMode pushPullMode,
        Action<object, object, FormulaPushPullMode> map)
    {
        map(targetconstraint, frameworkConstraint, pushPullMode);
        targetconstraint.ConstraintTypeName = frameworkConstraint.ConstraintTypeName;
    }

    /// <summary>
    /// Picks the command id to store on the target. If the framework row's own value was
    /// overwritten, the current commandId is used. Otherwise the framework row's existing id is
    /// used, or commandId if that id is null. Example: framework LimitsCommandId 7, not
    /// overwritten, commandId 12 gives 7; if it is overwritten, 12. Both flag blocks can run in one
    /// call.
    /// </summary>
    public static void LinkFrameworkConstraintIfNeeded(
        int commandId,
        IHasPushPullFrameworkValue frameworkConstraint,
        IHasPushPullFrameworkValue targetConstraint,
        FormulaPushPullMode pushPullMode,
        bool altIsFrameworkValueOverwritten)
    {
        if (pushPullMode.HasFlag(FormulaPushPullMode.Limits))
        {
            var newId = frameworkConstraint.IsLimitsFrameworkValueOverwritten
                ? commandId
                : frameworkConstraint.LimitsCommandId ?? commandId;
            targetConstraint.LimitsCommandId = newId;
            targetConstraint.IsLimitsFrameworkValueOverwritten = altIsFrameworkValueOverwritten;
        }

        if (pushPullMode.HasFlag(FormulaPushPullMode.MinMax))
        {
            var newId = frameworkConstraint.IsMinMaxFrameworkValueOverwritten
                ? commandId
                : frameworkConstraint.MinMaxCommandId ?? commandId;
            targetConstraint.MinMaxCommandId = newId;
            targetConstraint.IsMinMaxFrameworkValueOverwritten = altIsFrameworkValueOverwritten;
        }
    }

    /// <summary>
    /// Removes the command id from every listed row. Values are nulled and the flag is reset only
    /// when the row was not marked overwritten or overwriteLocalValues is true. A row that keeps
    /// its local values also keeps its overwritten flag.
    /// </summary>
    public static void ClearFrameworkValues<TRow>(
        IEnumerable<TRow> limitConstraintsToClear,
        IEnumerable<TRow> minMaxConstraintsToClear,
        bool overwriteLocalValues)
        where TRow : Norrorel.Framework.Blobs.BlobValue
        , IHasPushPullFrameworkConstraint, IHasPushPullFrameworkValue, new()
    {
        foreach (var row in limitConstraintsToClear)
        {
            row.LimitsCommandId = null;
            if (!row.IsLimitsFrameworkValueOverwritten || overwriteLocalValues)
            {
                Map(row, null, FormulaPushPullMode.Limits);
                row.IsLimitsFrameworkValueOverwritten = false;
            }
        }

        foreach (var row in minMaxConstraintsToClear)
        {
            row.MinMaxCommandId = null;
            if (!row.IsMinMaxFrameworkValueOverwritten || overwriteLocalValues)
            {
                Map(row, null, FormulaPushPullMode.MinMax);
                row.IsMinMaxFrameworkValueOverwritten = false;
            }
        }
    }

    /// <summary>
    /// A null source writes null into every field of the selected group, and the clearing methods
    /// rely on this to empty a row. Fields outside the mode are left unchanged.
    /// </summary>
    public static void Map(IHasMinMaxLowerUpperLimit target, IHasMinMaxLowerUpperLimit source, FormulaPushPullMode pushPullMode)
    {
        if (pushPullMode.HasFlag(FormulaPushPullMode.MinMax))
        {
            target.Minimum = source?.Minimum;
            target.Maximum = source?.Maximum;
        }

        if (pushPullMode.HasFlag(FormulaPushPullMode.Limits))
        {
            target.LowerLimit = source?.LowerLimit;
            target.UpperLimit = source?.UpperLimit;
        }

    }

    /// <summary>
    /// Returns true if any field in a selected group has a value. With neither flag set it returns
    /// false. Example: mode Limits with only Minimum set gives false.
    /// </summary>
    public static bool HasConstraintValue(IHasMinMaxLowerUpperLimit iHasPushPullFrameworkConstraintValue, FormulaPushPullMode pushPullMode)
    {
        bool hasMinimum = iHasPushPullFrameworkConstraintValue.Minimum.HasValue;
        bool hasMaximum = iHasPushPullFrameworkConstraintValue.Maximum.HasValue;
        bool hasLowerLimit = iHasPushPullFrameworkConstraintValue.LowerLimit.HasValue;
        bool hasUpperLimit = iHasPushPullFrameworkConstraintValue.UpperLimit.HasValue;

        var hasConstraintValue = false;
        if (pushPullMode.HasFlag(FormulaPushPullMode.Limits))
        {
            hasConstraintValue |= hasLowerLimit || hasUpperLimit;
        }
        if (pushPullMode.HasFlag(FormulaPushPullMode.MinMax))
        {
            hasConstraintValue |= hasMinimum || hasMaximum;
        }

        return hasConstraintValue;
    }

    public static bool ClearFrameworkReferences<T>(Norrorel.Framework.Blobs.BlobValueCollection<T> constraintCollection, int? commandId, bool canRemoveFrameworkValues)
        where T : Norrorel.Framework.Blobs.BlobValue, IHasPushPullFrameworkConstraint, IHasPushPullFrameworkValue, new()
    {
        // When commandId is null, every row linked to any command is selected. ToList fixes the
        // selection before the loop changes the LimitsCommandId that the filter reads.
        var limitConstraintsToClear = constraintCollection.Where(x => commandId == null ? x.LimitsCommandId != null : x.LimitsCommandId == commandId).ToList();
        foreach (var remove in limitConstraintsToClear)
        {
            // Values are wiped only when removal is allowed and the row kept no local override. In
            // every case the row loses its command id.
            if (canRemoveFrameworkValues && !remove.IsLimitsFrameworkValueOverwritten)
            {
                Map(remove, null, FormulaPushPullMode.Limits);
                remove.LimitsCommandId = null;
            }
            else
            {
                // just set the id as empty so that the same row on another command are not removed
                remove.LimitsCommandId = null;
                // Once the row is unlinked, the values it kept become plain local values, so the
                // overwritten flag no longer applies.
                remove.IsLimitsFrameworkValueOverwritten = false;
            }
        }

        var minMaxConstraintsToClear = constraintCollection.Where(x => commandId == null ? x.MinMaxCommandId != null : x.MinMaxCommandId == commandId).ToList();
        foreach (var remove in minMaxConstraintsToClear)
        {
            if (canRemoveFrameworkValues && !remove.IsMinMaxFrameworkValueOverwritten)
            {
                Map(remove, null, FormulaPushPullMode.MinMax);
                remove.MinMaxCommandId = null;
            }
            else
            {
                // just set the id as empty so that the same row on another command are not removed
                remove.MinMaxCommandId = null;
                remove.IsMinMaxFrameworkValueOverwritten = false;
            }
        }
        // True when at least one row in either group was linked, whether or not its values were
        // wiped.
        var anyChanges = limitConstraintsToClear.Count > 0 || minMaxConstraintsToClear.Count > 0;
        return anyChanges;
    }

}
