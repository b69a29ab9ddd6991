/*
 * Shared state for the formula compare report pages, holding the configuration, layout and change
 * flags.
 */
using Bestmix.Domain.DomainObjects;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Frontend.ViewModels.Wizard.ListReports;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.ListReports;

public class SharedFormulaCompare : ISharedConfiguration, ISharedPendingChanges, ISpreadsheetState, IHasFillableNutrients
{
    #region Properties

    /// <summary>
    /// Virtual so that SharedProductCompare can replace the setter and keep its version count in
    /// step with the settings.
    /// </summary>
    public virtual Configuration Configuration { get; set; }

    public bool HasPendingChanges { get; set; }

    public string Layout { get; set; }

    public bool IndividualSelectionChanged { get; set; }

    public int? SpreadsheetDefinitionId => Configuration.Settings.SpreadsheetDefinitionId;

    #endregion
}
