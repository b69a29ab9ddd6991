/*
 * Immutable payload for an edited field of a formula's external constraint: formula id, constraint
 * id, field name and new numeric value.
 */
using System;
using Norrorel.Framework.Core;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Business;

public class FormulaExternalConstraintValueChangedEventArgs : EventArgs
{
    public FormulaExternalConstraintValueChangedEventArgs(NorrorelTypedId mainFormulaTypedId, int constraintId, string fieldName, double? newValue)
    {
        MainFormulaTypedId = mainFormulaTypedId;
        ConstraintId = constraintId;
        FieldName = fieldName;
        // The value is double?, so null is a valid new value and handlers must allow for it.
        NewValue = newValue;
    }

    public NorrorelTypedId MainFormulaTypedId { get; }

    public int ConstraintId { get; }

    public string FieldName { get; }

    public double? NewValue { get; }
}
