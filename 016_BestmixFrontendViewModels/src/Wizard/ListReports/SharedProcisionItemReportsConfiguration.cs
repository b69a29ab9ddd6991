/*
 * Item report configuration that carries a shared state and an optional production order project,
 * both given through the primary constructor.
 */
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Frontend.ViewModels.Wizard.ListReports;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.ListReports;

public sealed class SharedProcisionItemReportsConfiguration(IProcisionSharedState sharedState, ProductionOrderProject project = null) : SharedConfiguration, ISharedProcisionItemReportsConfiguration
{
    #region Properties

    public IProcisionSharedState SharedState { get; } = sharedState;

    /// <summary>
    /// Defaults to null when no project is passed, and stays settable afterwards.
    /// </summary>
    public ProductionOrderProject Project { get; set; } = project;

    #endregion
}
