/*
 * Exposes the included production orders as a getter-only list.
 */
using Bestmix.Domain.DomainObjects.Procision;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders;

public interface IHasIncludedProductionOrders
{
    List<ProductionOrder> IncludedProductionOrders { get; }
}
