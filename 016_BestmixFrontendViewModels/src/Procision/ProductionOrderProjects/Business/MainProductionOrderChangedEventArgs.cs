/*
 * Carries the id of the production order that became the main production order.
 */
namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.Business;

public class MainProductionOrderChangedEventArgs : EventArgs
{
    public MainProductionOrderChangedEventArgs(int productionOrderId)
    {
        ProductionOrderId = productionOrderId;
    }

    public int ProductionOrderId { get; }
}    
