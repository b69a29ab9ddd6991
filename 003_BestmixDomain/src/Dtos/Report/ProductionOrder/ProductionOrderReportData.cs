/*
 * Pairs a production order with the side-loaded data its report needs, as one read-only holder
 * whose values are fixed at construction.
 */
namespace Bestmix.Domain.Dtos.Report.ProductionOrder
{
    public sealed class ProductionOrderReportData
    {
        public DomainObjects.Procision.ProductionOrder ProductionOrder { get; }
        public ProductionOrderReportSideLoadedData SideLoadedData { get; }

        public ProductionOrderReportData(DomainObjects.Procision.ProductionOrder productionOrder, ProductionOrderReportSideLoadedData sideLoadedData)
        {
            ProductionOrder = productionOrder;
            SideLoadedData = sideLoadedData;
        }

        /// <summary>
        /// Lets callers unpack both parts in one step, for example var (order, sideData) =
        /// reportData.
        /// </summary>
        public void Deconstruct(out DomainObjects.Procision.ProductionOrder productionOrder, out ProductionOrderReportSideLoadedData sideLoadedData)
        {
            productionOrder = ProductionOrder;
            sideLoadedData = SideLoadedData;
        }
    }
}
