/*
 * Observable collection of FormulaMessageRow items, created empty or filled from an existing
 * sequence passed to the base constructor.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos;

public sealed class FormulaMessageRowCollection : NorrorelObservableCollection<FormulaMessageRow> {
    public FormulaMessageRowCollection() { }

    public FormulaMessageRowCollection(IEnumerable<FormulaMessageRow> formulaMessageRows) : base(formulaMessageRows) { }
}
