/*
 * Two contracts, both extending the included-orders contract, for views whose product version
 * depends on other input. One ties the version to a product, with a settable product list, a
 * filter, a read-only flag and master and version notifications. The other ties it to a production
 * date and has a getter-only product list. Both return a disposable from CreateButtonBarDisabler.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders;

public interface IHasVersionLinkedToProduct : IHasIncludedProductionOrders
{
    List<ListProduct> ProductsFromMaster { get; set; }
    ListProduct Product { get; }

    void NotifyEntityProductMasterUpdated(bool restorePrevious);
    void NotifyEntityProductVersionUpdated();

    bool IsVersionSelectionReadOnly { get; }
    NorrorelFilter<ListProduct> ProductsFilter { get; }

    IDisposable CreateButtonBarDisabler();
}

public interface IHasVersionLinkedToProductionDate : IHasIncludedProductionOrders
{
    List<ListProduct> ProductsFromMaster { get; }

    void NotifyEntityProductionDateUpdated(bool restorePrevious);

    IDisposable CreateButtonBarDisabler();
}
