/*
 * Holds the state that the pages of the recipe price calculation wizard share: the configuration
 * being edited, the spreadsheet layout, and flags that tell the preview page to rebuild its
 * sheets.
 */
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Bestmix.Frontend.ViewModels.Wizard.ListReports;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.RecipeCalculatePrices
{
	public class SharedRecipePriceCalculation : ISharedConfiguration, ISharedPendingChanges, ISpreadsheetState
	{
		public Configuration Configuration { get; set; }
		public bool HasPendingChanges { get; set; }
		public string Layout { get; set; }
		public bool IndividualSelectionChanged { get; set; }
		/// <summary>
		/// This reads the settings of Configuration, so Configuration must be set before the id is
		/// used.
		/// </summary>
		public int? SpreadsheetDefinitionId => Configuration.Settings.RecipePriceCalculationSpreadsheetDefinitionId;
	}
}
