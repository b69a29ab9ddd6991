/*
 * Shared state for the production order project composition report pages, combining the
 * configuration, layout and change flags with the project and its shared state.
 */
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Frontend.ViewModels.Wizard.ListReports;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.ListReports;

public sealed class SharedPOProject_ML_Composition : ISharedPOProjectComposition, ISpreadsheetState
{
    #region Properties

    public Configuration Configuration { get; set; }

    public bool HasPendingChanges { get; set; }

    public string Layout { get; set; }

    public bool IndividualSelectionChanged { get; set; }

    /// <summary>
    /// Derived from the configuration settings on each read, so it throws while Configuration is
    /// null.
    /// </summary>
    public int? SpreadsheetDefinitionId => Configuration.Settings.SpreadsheetDefinitionId;

    public ProductionOrderProject ProductionOrderProject { get; set; }

    /// <summary>
    /// Settable separately from ProductionOrderProject; nothing here keeps the two in step.
    /// </summary>
    public ProductionOrderProjectSharedState SharedState { get; set; }

    #endregion
}
