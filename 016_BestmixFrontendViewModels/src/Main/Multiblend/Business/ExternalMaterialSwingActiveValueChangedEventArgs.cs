/*
 * Event payload naming a main formula and a constraint id whose external material swing active
 * value changed.
 */
using System;
using Norrorel.Framework.Core;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Business;

public class ExternalMaterialSwingActiveValueChangedEventArgs : EventArgs
{
    public ExternalMaterialSwingActiveValueChangedEventArgs(NorrorelTypedId mainFormulaTypedId, int constraintId)
    {
        // Only the formula id is checked for null; ConstraintId is an int and is stored unchecked,
        // so zero or negative ids pass through.
        MainFormulaTypedId = mainFormulaTypedId ?? throw new ArgumentNullException(nameof(mainFormulaTypedId));
        ConstraintId = constraintId;
    }

    public NorrorelTypedId MainFormulaTypedId { get; }

    public int ConstraintId { get; }
}
