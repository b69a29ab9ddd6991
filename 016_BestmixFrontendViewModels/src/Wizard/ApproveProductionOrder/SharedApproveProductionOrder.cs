/*
 * Holds the state shared by the approve-production-order wizard pages: the approval configuration
 * inherited from SharedConfiguration, the order being approved, side-loaded report data and step
 * flags. The constructor sets the first three; HasReportStep, Report and Export stay false until a
 * caller sets them.
 */
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.ApproveProductionOrder;

public class SharedApproveProductionOrder : SharedConfiguration, ISharedApproveProductionOrder
{
    public bool HasReportStep { get; set; }

    public ProductionOrder ProductionOrder { get; set; }

    public IReportSideLoadedData ReportSideLoadedData { get; set; }

    public bool Report { get; set; }
    public bool Export { get; set; }

    public SharedApproveProductionOrder(Configuration approveConfiguration, ProductionOrder productionOrder, IReportSideLoadedData reportSideLoadedData)
    {
        Configuration = approveConfiguration;
        ProductionOrder = productionOrder;

        ReportSideLoadedData = reportSideLoadedData;
    }
}
