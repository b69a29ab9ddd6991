/*
 * Wraps one list formula as a row whose formula stays settable.
 */
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Domain.Dtos.SampleProcessing;

public class AffectedItemsRow(IListFormula formula){
    public IListFormula Formula { get; set; } = formula;
}
