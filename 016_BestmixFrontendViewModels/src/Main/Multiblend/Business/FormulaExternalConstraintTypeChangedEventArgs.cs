/*
 * Immutable payload for a changed external constraint type on a main formula, carrying the
 * constraint id and the new type as a name string.
 */
using System;
using Norrorel.Framework.Core;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Business;

public class FormulaExternalConstraintTypeChangedEventArgs : EventArgs
{
    public FormulaExternalConstraintTypeChangedEventArgs(NorrorelTypedId mainFormulaTypedId, int constraintId, string constraintTypeName)
    {
        // Unlike the composition events, no null check is made here, so MainFormulaTypedId and
        // ConstraintTypeName may be null.
        MainFormulaTypedId = mainFormulaTypedId;
        ConstraintId = constraintId;
        ConstraintTypeName = constraintTypeName;
    }

    public NorrorelTypedId MainFormulaTypedId { get; }

    public int ConstraintId { get; }

    public string ConstraintTypeName { get; }
}
