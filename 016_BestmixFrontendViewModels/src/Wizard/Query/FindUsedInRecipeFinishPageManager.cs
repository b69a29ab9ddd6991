/*
 * Picks the wizard finishing page for a used-in-recipe query based on the chosen result type.
 * SideBySide maps to the side-by-side result view and ReportPreview to the spreadsheet view. Any
 * other value throws. When the active finisher changes, the old page is unregistered by its
 * concrete type.
 */
using Norrorel.Framework.Frontend.Classes.Wizard;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Frontend.ViewModels.Wizard.ListReports;

namespace Bestmix.Frontend.ViewModels.Wizard.Query
{
    public class FindUsedInRecipeFinishPageManager : WizardDynamicFinisherManager
    {
        public FindUsedInRecipeFinishPageManager(Dictionary<string, IWizardDynamicFinisher> dynamicFinishersByName, string defaultPageEnumValue)
            : base(dynamicFinishersByName, defaultPageEnumValue)
        {
        }

        /// <summary>
        /// Finishers are looked up by fixed string keys in the dictionary given to the constructor.
        /// </summary>
        protected override IWizardDynamicFinisher? DetermineActiveFinisher(string queryDefinitionResultType)
        {
            IWizardDynamicFinisher? activeFinisher;
            
            if (queryDefinitionResultType == BestmixQueryDefinitionResultType.SideBySide.Name)
            {
                // GetValueOrDefault returns null when no finisher is registered under exactly this
                // key, so a misspelled key yields no active finisher rather than an error.
                activeFinisher = DynamicFinishersByName.GetValueOrDefault("FindUsedInRecipeResultSideBySideViewModel");
            }
            else if (queryDefinitionResultType == BestmixQueryDefinitionResultType.ReportPreview.Name)
            {
                activeFinisher = DynamicFinishersByName.GetValueOrDefault("SpreadsheetControlViewModel");
            }
            else
            {
                throw new ArgumentOutOfRangeException(
                    $"Unsupported queryDefinitionResultType option {queryDefinitionResultType}");
            }

            return activeFinisher;
        }

        /// <summary>
        /// The concrete type of the old finisher decides which page type is removed from the
        /// wizard.
        /// </summary>
        protected override async Task UnregisterOldFinisher(IWizardDynamicFinisher oldFinisher, IWizardPageContext wizard)
        {
            if(oldFinisher is FindUsedInRecipeResultSideBySideViewModel)
            {
                await wizard.UnregisterPage<FindUsedInRecipeResultSideBySideViewModel>();
            }
            else if(oldFinisher is SpreadsheetControlViewModel<ListReports.ISpreadsheetState>)
            {
                await wizard.UnregisterPage<SpreadsheetControlViewModel<ListReports.ISpreadsheetState>>();
            }
            else
            {
                throw new ArgumentOutOfRangeException($"Unsupported viewmodel type for oldFinisher");
            }
        }
    }
}
