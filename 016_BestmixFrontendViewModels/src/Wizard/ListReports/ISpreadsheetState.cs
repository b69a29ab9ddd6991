using Bestmix.Frontend.ViewModels.Wizard.Generic;

namespace Bestmix.Frontend.ViewModels.Wizard.ListReports
{
    /// <summary>
    /// On this interface the settings are stored that are concerned with the spreadsheet generation in the SpreadsheetWizardViewModel and the specific 
    /// Shared variant e.g. ISharedRecipeConsumption in the RecipeConsumptionWizardViewModel.
    /// </summary>
    public interface ISpreadsheetState : ISharedPendingChanges
    {
        /// <summary>
        /// IndividualSelectionChanged also appears on other shared interfaces. A class implementing
        /// several of them satisfies all with one property.
        /// </summary>
        public string Layout { get; set; }
        public bool IndividualSelectionChanged { get; set; }
        /// <summary>
        /// Get-only and nullable, so null can mean no stored spreadsheet definition.
        /// </summary>
        public int? SpreadsheetDefinitionId { get; }
    }
}
