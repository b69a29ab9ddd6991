/*
 * Holds the state shared across the multiblend consumption report wizard: its configuration,
 * layout text, a flag for changed individual selections, and the helper that builds the report's
 * sheets.
 */
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Bestmix.Frontend.ViewModels.Wizard.ListReports;

namespace Bestmix.Frontend.ViewModels.Helpers.MultiblendConsumptionReport
{
    public class SharedMultiblendConsumptionReport : SharedConfiguration, ISpreadsheetState, ISharedPendingChanges
    {
        public SharedMultiblendConsumptionReport(MultiblendConsumptionReportHelper consumptionReportHelper)
        {
            ConsumptionReportHelper = consumptionReportHelper;
        }

        public string Layout { get; set; }
        public bool IndividualSelectionChanged { get; set; }

        /// <summary>
        /// Read from the configuration settings on each access, so it reflects any later change to
        /// them.
        /// </summary>
        public int? SpreadsheetDefinitionId => Configuration.Settings.SpreadsheetDefinitionId;
        public MultiblendConsumptionReportHelper ConsumptionReportHelper { get; }
    }
}
