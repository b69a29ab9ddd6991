/*
 * Shared wizard state for the multiblend prices report. Its constructor seeds it from the
 * multiblend, and it links back to the helper that created it. Layout, the selection-change flag
 * and the forecast list and dimension ids can be changed later. The spreadsheet definition id is
 * always read live from the configuration settings.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Bestmix.Frontend.ViewModels.Wizard.ListReports;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Helpers.MultiblendPricesReport
{
    public class SharedMultiblendPricesReport : SharedConfiguration, ISpreadsheetState, ISharedPendingChanges
    {
        public string? Layout { get; set; }
        public readonly bool ListSourceFromProject;
        public SharedMultiblendPricesReport(MultiblendPricesReportHelper pricesReportHelper, RecipeMultiblend multiblend, int? wdsDimensionId)
        {
            PricesReportHelper = pricesReportHelper;
            // True only when the multiblend's lists source name equals the MultiblendProject
            // source name.
            ListSourceFromProject = multiblend.ListsSourceName == BestmixMultiblendListsSource.MultiblendProject.Name;
            ForecastListId = multiblend.ForecastListId.GetValueOrDefault();
            // The multiblend's dimension wins; otherwise wdsDimensionId is used, and when both are
            // null the value is 0.
            DimensionId = multiblend.DimensionId ?? wdsDimensionId.GetValueOrDefault();
            DimensionSelections = multiblend.DimensionSelections;
            IsMultiDimension = multiblend.IsMultiDimension;
        }

        public bool IndividualSelectionChanged { get; set; }
        public int? SpreadsheetDefinitionId => Configuration.Settings.SpreadsheetDefinitionId;
        public int ForecastListId { get; set; }
        public int DimensionId { get; set; }
        public BlockingEntityIdWithSequenceCollection DimensionSelections { get; set; }
        public bool IsMultiDimension { get;  }

        public MultiblendPricesReportHelper PricesReportHelper { get; }
    }
}
