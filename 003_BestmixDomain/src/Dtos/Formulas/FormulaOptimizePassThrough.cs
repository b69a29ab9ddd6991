/*
 * Carries a FormulaCache along with overruling prices in a three-level concurrent map keyed by
 * int, int and NorrorelTypedId, so several threads can add entries at once.
 */
using System.Collections.Concurrent;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Formulas
{
    public class FormulaOptimizePassThrough
    {
        public FormulaCache FormulaCache { get; set; }
        public ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, PriceData>>> OverrulingPrices { get; set; }
    }
}
