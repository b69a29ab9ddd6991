/*
 * Parameters control for one production order. InitializeParameters takes the order, its
 * optimization status and its prices; there is also an Initialized flag, an extra-information view
 * model and Clear.
 */
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.ProductionOrders.ProductionOrderDetail;

public interface IProductionOrderProjectProductionOrderParametersControlViewModel
{
    bool Initialized { get; }

    ProductionOrderExtraInformationViewModel ExtraInformationViewModel { get; }

    Task InitializeParameters(ProductionOrder productionOrder, BestmixFormulaOptimizationStatus optimizationStatus, ProductionOrderPrices prices);


    void Clear();
}
