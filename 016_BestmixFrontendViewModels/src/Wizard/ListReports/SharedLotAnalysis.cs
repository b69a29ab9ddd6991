/*
 * Shared state for the lot analysis report pages: configuration, layout and change flags.
 */
using Bestmix.Domain.DomainObjects;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Frontend.ViewModels.Wizard.ListReports;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.ListReports;

public class SharedLotAnalysis : ISharedConfiguration, ISharedPendingChanges, ISpreadsheetState, IHasFillableNutrients
{
    #region Properties

    public Configuration Configuration { get; set; }

    public string Layout { get; set; }

    public bool IndividualSelectionChanged { get; set; }

    /// <summary>
    /// Computed from Configuration.Settings on each read; with no Configuration the read throws.
    /// </summary>
    public int? SpreadsheetDefinitionId => Configuration.Settings.SpreadsheetDefinitionId;

    public bool HasPendingChanges { get; set; }

    #endregion
}
