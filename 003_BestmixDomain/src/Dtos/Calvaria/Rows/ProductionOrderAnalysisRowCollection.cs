/*
 * Observable collection of ProductionOrderAnalysisRow items, seeded from an enumerable by the base
 * constructor, with no members of its own.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Calvaria.Rows
{
    public sealed class ProductionOrderAnalysisRowCollection : NorrorelObservableCollection<ProductionOrderAnalysisRow>
    {
        public ProductionOrderAnalysisRowCollection(IEnumerable<ProductionOrderAnalysisRow> items) : base(items)
        {
        }
    }
}
