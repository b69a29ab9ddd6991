/*
 * Adds a settable production order project and its shared state to the configuration and
 * spreadsheet settings, which share one pending-changes flag.
 */
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.ListReports
{
    public interface ISharedPOProjectComposition : ISharedConfiguration, ISpreadsheetState
    {
        ProductionOrderProject ProductionOrderProject { get; set; }
        ProductionOrderProjectSharedState SharedState { get; set; }
    }
}
