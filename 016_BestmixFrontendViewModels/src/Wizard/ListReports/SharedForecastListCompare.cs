/*
 * Shared state for the forecast list compare report pages: configuration, spreadsheet layout,
 * change flags, and where the report was opened from.
 */
using Bestmix.Domain.DomainObjects;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Frontend.ViewModels.Wizard.ListReports;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.ListReports;

public class SharedForecastListCompare : ISharedConfiguration, ISharedPendingChanges, ISpreadsheetState
{
    #region Properties

    public Configuration Configuration { get; set; }

    public string Layout { get; set; }

    public bool IndividualSelectionChanged { get; set; }

    /// <summary>
    /// Computed from the configuration settings, so reading it before Configuration is set throws.
    /// </summary>
    public int? SpreadsheetDefinitionId => Configuration.Settings.SpreadsheetDefinitionId;

    public bool HasPendingChanges { get; set; }

    public ForecastListCompareReportOpenedFrom OpenedFrom { get; set; }

    #endregion
}
