/*
 * Shared state for the approve production order wizard. It combines configuration and pending
 * changes with the order, side-loaded report data, and flags for a report step, reporting and
 * exporting.
 */
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.ApproveProductionOrder;

public interface ISharedApproveProductionOrder
    : ISharedConfiguration, ISharedPendingChanges
{
    bool HasReportStep { get; set; }
    ProductionOrder ProductionOrder { get; set; }
    IReportSideLoadedData ReportSideLoadedData { get; set; }
    bool Report { get; set; }
    bool Export { get; set; }
}
