/*
 * Observable collection of production order rows; the seeding constructor adds the given items
 * through AddRange after base construction.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Procision.Rows
{
    public class ProductionOrderProjectProductionOrderRowCollection : NorrorelObservableCollection<ProductionOrderProjectProductionOrderRow>
    {
        public ProductionOrderProjectProductionOrderRowCollection() { }

        public ProductionOrderProjectProductionOrderRowCollection(System.Collections.Generic.IEnumerable<ProductionOrderProjectProductionOrderRow> items)
        {
            this.AddRange(items);
        }

    }
}
