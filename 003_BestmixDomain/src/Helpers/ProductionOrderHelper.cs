/*
 * Sorts production orders by a sorting method name: Sequence orders by sequence and then
 * production date, and ProductionDate orders by date alone. The list-object overload can first
 * group by production line when the optimization type is ProductionSchedule. Any other sorting
 * method name throws NotImplementedException as soon as the method is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.ListObjects.Procision;

namespace Bestmix.Domain.Helpers
{
    public static class ProductionOrderHelper
    {
        public static readonly bool StartedLotUseFirst;

        public static IEnumerable<ProductionOrder> OrderBySortingMethod(this IEnumerable<ProductionOrder> productionOrders, string sortingMethodName)
        {
            // Names are compared with ordinal, case-sensitive string equality.
            if (sortingMethodName == BestmixProductionOrderSortingMethod.Sequence.Name)
            {
                return productionOrders
                    .OrderBy(x => x.Sequence)
                    .ThenBy(x => x.ProductionDate);
            }

            if (sortingMethodName == BestmixProductionOrderSortingMethod.ProductionDate.Name)
            {
                return productionOrders
                    .OrderBy(x => x.ProductionDate);
            }

            throw new NotImplementedException("Sorting method not implemented yet");
        }

        public static IEnumerable<ListProductionOrder> OrderBySortingMethod(this IEnumerable<ListProductionOrder> productionOrders, 
            string optimizationTypeName, string sortingMethodName)
        {
            // Ordering by a constant puts every item in a tie, which yields an IOrderedEnumerable
            // so the optional criteria below can all be chained with ThenBy. OrderBy is stable, so
            // this key alone keeps the input order.
            var ordered = productionOrders.OrderBy(x => true);
            if (optimizationTypeName == BestmixFormulaOptimizationType.ProductionSchedule.Name)
            {
                ordered = ordered.ThenBy(x => x.ProductionLineId);
            }
            if (sortingMethodName == BestmixProductionOrderSortingMethod.Sequence.Name)
            {
                ordered = ordered
                    .ThenBy(x => x.Sequence)
                    .ThenBy(x => x.ProductionDate);
            }
            else if (sortingMethodName == BestmixProductionOrderSortingMethod.ProductionDate.Name)
            {
                ordered = ordered
                    .ThenBy(x => x.ProductionDate);
            }
            else
            {
                throw new NotImplementedException("Sorting method not implemented yet");
            }
            return ordered;
        }
    }
}
