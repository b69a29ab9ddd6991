/*
 * Configuration-based report state exposing a shared state and a production order project, both
 * read-only through this interface.
 */
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.ListReports
{
    public interface ISharedProcisionItemReportsConfiguration : ISharedConfiguration
    {
        IProcisionSharedState SharedState { get; }
        ProductionOrderProject Project { get; }
    }
}
