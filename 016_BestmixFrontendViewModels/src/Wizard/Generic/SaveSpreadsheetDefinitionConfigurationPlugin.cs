/*
 * Saves the current spreadsheet layout as a spreadsheet definition, taking the definition id from
 * the shared configuration's settings rather than from the spreadsheet state. It first syncs the
 * wizard pages. It then opens the stored definition, or creates a new one typed by the plugin's
 * definition type. Finally it shows the save dialog over the wizard's current page, with
 * TriggerSave raised while the dialog is awaited.
 */
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Bestmix.Frontend.ViewModels.Wizard.ListReports;
using Bestmix.Frontend.ViewModels.Wizard;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Wizard.Generic
{
    public class SaveSpreadsheetDefinitionConfigurationPlugin<T> : SaveSpreadsheetDefinitionPlugin<T>, IWizardPlugin where T : class, Bestmix.Frontend.ViewModels.Wizard.ListReports.ISpreadsheetState, Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased.ISharedConfiguration
    {
        public SaveSpreadsheetDefinitionConfigurationPlugin(SpreadsheetControlViewModel<T> spreadsheetControlViewModel,
                                                            Bestmix.Frontend.ViewModels.Wizard.ListReports.ISpreadsheetState sharedConsumption,
                                                            BestmixSpreadsheetDefinitionType spreadSheetDefinitionType, int sequence = 1) :
            base(spreadsheetControlViewModel, spreadSheetDefinitionType, sharedConsumption, spreadsheetControlViewModel.TabManager, sequence)
        {
            // IsVisible is overridden below with its own getter-only backing field, so the base
            // constructor's assignment is not what callers read; without this line the property
            // would always be false.
            this.IsVisible = spreadsheetControlViewModel.Permissions.HasFunctionPermission(BestmixFunctionPermission.Wizard_SaveSpreadsheet);
        }

        public override async Task ExecutePlugin()
        {
            // Pages are synced with true before the configuration is read on the next line.
            await this._spreadsheetControlViewModel.Wizard.SyncPages(true);
            var configuration = this._spreadsheetControlViewModel.SpreadsheetState.Configuration;
            SpreadsheetDefinition spreadsheetDefinition;
            // A stored id opens that definition; otherwise a new one is created with its domain
            // subtype set to the plugin's definition type through a chained API function argument.
            if (configuration.Settings.SpreadsheetDefinitionId != null)
            {
                spreadsheetDefinition = await this._spreadsheetControlViewModel.ApiClient.Open<SpreadsheetDefinition>(configuration.Settings.SpreadsheetDefinitionId.Value);
            }
            else
            {
                spreadsheetDefinition = await this._spreadsheetControlViewModel.ApiClient.Create<SpreadsheetDefinition>(new ApiFunctionWithArgumentCollection(new ApiFunctionWithArgument(ApiFunction.SetSpreadsheetDefinitionDomainSubType, new FunctionArgument().WithEnum(this._spreadsheetDefinitionType))).ComposeChainedFunctionArgument());
            }
            // TriggerSave is true only while the dialog below is awaited and is cleared once it
            // returns.
            this._spreadsheetControlViewModel.TriggerSave = true;
            var currentLayout = this._spreadsheetControlViewModel.Layout;
            // Unlike the base, this passes the wizard's current page to ShowDialog and takes the
            // tab manager from the view model.
            await this._spreadsheetControlViewModel.DialogProvider.ShowDialog(new SaveSpreadsheetDefinitionViewModel(spreadsheetDefinition, this._spreadsheetDefinitionType, currentLayout, this._spreadsheetControlViewModel.TabManager), this._spreadsheetControlViewModel.Wizard.CurrentPage);
            this._spreadsheetControlViewModel.TriggerSave = false;
        }

        /// <summary>
        /// Replaces the base visibility with a separate backing field set in this class's
        /// constructor.
        /// </summary>
        public override bool IsVisible { get; }
    }
}
