/*
 * Event payload naming the main formula whose consolidated composition constraint type changed,
 * with the formula id required.
 */
using System;
using Norrorel.Framework.Core;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Business;

public class ConsolidatedCompositionConstraintTypeChangedEventArgs : EventArgs
{
    public ConsolidatedCompositionConstraintTypeChangedEventArgs(NorrorelTypedId mainFormulaTypedId)
    {
        // A null id throws ArgumentNullException here, so handlers never receive a null
        // MainFormulaTypedId.
        MainFormulaTypedId = mainFormulaTypedId ?? throw new ArgumentNullException(nameof(mainFormulaTypedId));
    }

    public NorrorelTypedId MainFormulaTypedId { get; }
}
