/*
 * Wizard button plugin for saving a spreadsheet definition. The constructor wires up the button
 * text, an enable check on the shared layout, async execution, no shortcut key, a sequence number
 * and permission-based visibility. Executing opens the definition whose id is in the shared
 * spreadsheet state, or creates a new one of the given definition type. It then shows a save
 * dialog for the view model's current layout, with TriggerSave raised while the dialog is open.
 * ExecutePlugin and IsVisible are virtual, so a subclass can change where the id comes from and
 * how visibility is set.
 */
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Bestmix.Frontend.ViewModels.Wizard.ListReports;
using Bestmix.Frontend.ViewModels.Wizard;
using System.Windows.Input;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Wizard.Generic
{
    /// <summary>
    /// The id and layout checks use the separate ISpreadsheetState passed in, not the view model's
    /// T.
    /// </summary>
    public class SaveSpreadsheetDefinitionPlugin<T> : IWizardPlugin where T : class, Bestmix.Frontend.ViewModels.Wizard.ListReports.ISpreadsheetState
    {
        private readonly ITabManager _tabManager;
        public readonly SpreadsheetControlViewModel<T> _spreadsheetControlViewModel;

        public readonly BestmixSpreadsheetDefinitionType _spreadsheetDefinitionType;

        /// <summary>
        /// Shared state whose SpreadsheetDefinitionId decides between opening and creating in
        /// ExecutePlugin; it is not null-checked here.
        /// </summary>
        public Bestmix.Frontend.ViewModels.Wizard.ListReports.ISpreadsheetState _spreadsheetState;

        public SaveSpreadsheetDefinitionPlugin(SpreadsheetControlViewModel<T> spreadsheetControlViewModel,
                                               BestmixSpreadsheetDefinitionType spreadsheetDefinitionType,
                                               Bestmix.Frontend.ViewModels.Wizard.ListReports.ISpreadsheetState sharedState,
                                               ITabManager tabManager,
                                               int sequence = 1)
        {
            // Only the view model is null-checked, and it must be non-null because its Permissions
            // are read below.
            this._spreadsheetControlViewModel = spreadsheetControlViewModel ?? throw new ArgumentNullException(nameof(spreadsheetControlViewModel));
            this._spreadsheetDefinitionType = spreadsheetDefinitionType;
            this._spreadsheetState = sharedState;
            this.ButtonText = BestmixToken.UILabel_SaveSpreadsheet;
            // The lambda captures the sharedState parameter, so reassigning the public
            // _spreadsheetState field later does not change when the button is enabled.
            this.CanExecute = (_) => sharedState.Layout != null;
            // Execution goes through the virtual ExecutePlugin, so an override in a subclass runs
            // here.
            this.ExecuteAsync = (_) => this.ExecutePlugin();
            this.Key = Key.None;
            this.Modifiers = ModifierKeys.None;
            // Sequence is 1 when the caller passes nothing.
            this.Sequence = sequence;
            this.IsVisible = spreadsheetControlViewModel.Permissions.HasFunctionPermission(BestmixFunctionPermission.Wizard_SaveSpreadsheet);
            this._tabManager = tabManager;
        }

        public virtual async Task ExecutePlugin()
        {
            SpreadsheetDefinition spreadsheetDefinition;

            // The nullable id decides the path: with a value the existing definition is opened,
            // and without one a new definition is created with its domain subtype set.
            if (this._spreadsheetState.SpreadsheetDefinitionId != null)
            {
                spreadsheetDefinition = await this._spreadsheetControlViewModel.ApiClient.Open<SpreadsheetDefinition>(this._spreadsheetState.SpreadsheetDefinitionId.Value);
            }
            else
            {
                spreadsheetDefinition = await this._spreadsheetControlViewModel.ApiClient.Create<SpreadsheetDefinition>(new ApiFunctionWithArgumentCollection(new ApiFunctionWithArgument(ApiFunction.SetSpreadsheetDefinitionDomainSubType, new FunctionArgument().WithEnum(this._spreadsheetDefinitionType))).ComposeChainedFunctionArgument());
            }
            this._spreadsheetControlViewModel.TriggerSave = true;
            // The layout saved comes from the view model, not the _spreadsheetState.Layout that
            // CanExecute checked.
            var currentLayout = this._spreadsheetControlViewModel.Layout;
            // No owner page is passed here; TriggerSave is reset only after this awaited dialog
            // completes.
            await this._spreadsheetControlViewModel.DialogProvider.ShowDialog(new SaveSpreadsheetDefinitionViewModel(spreadsheetDefinition, this._spreadsheetDefinitionType, currentLayout, this._tabManager));
            this._spreadsheetControlViewModel.TriggerSave = false;
        }

        public NorrorelTranslateToken ButtonText { get; }
        public Func<object, Task> ExecuteAsync { get; }
        public Func<object, bool> CanExecute { get; }
        public Key Key { get; }
        public ModifierKeys Modifiers { get; }
        public int Sequence { get; }
        public virtual bool IsVisible { get; }
    }
}
