/*
 * Adds a wizard button that syncs the wizard's pages, takes the shared query definition (or the
 * default one if none is set), and opens a save dialog for it. Everything it uses comes from the
 * select view model given at construction. The constructor sets every button property once, so the
 * button is always enabled and visible and has no shortcut key.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Wizard.Query
{
    public class SaveQueryDefinitionPlugin : IWizardPlugin
    {
        private readonly SelectQueryDefinitionViewModel _selectQueryDefinitionViewModel;

        private readonly BestmixQueryDefinitionType _bestmixQueryDefinitionType;

        public NorrorelTranslateToken ButtonText { get; }

        public Func<object, Task> ExecuteAsync { get; }
        public Func<object, bool> CanExecute { get; }

        public Key Key { get; }

        public ModifierKeys Modifiers { get; }

        /// <summary>
        /// This is 1 unless the caller passes another sequence to the constructor.
        /// </summary>
        public int Sequence { get; }

        public bool IsVisible { get; }

        public SaveQueryDefinitionPlugin(SelectQueryDefinitionViewModel selectQueryDefinitionViewModel,
            BestmixQueryDefinitionType bestmixQueryDefinitionType, int sequence = 1)
        {
            // Both arguments are required, and a null throws ArgumentNullException before any
            // property is set.
            _selectQueryDefinitionViewModel = selectQueryDefinitionViewModel ?? throw new ArgumentNullException(nameof(selectQueryDefinitionViewModel)); 
            _bestmixQueryDefinitionType = bestmixQueryDefinitionType ?? throw new ArgumentNullException(nameof(bestmixQueryDefinitionType));

            ButtonText = BestmixToken.UILabel_SaveQueryDefinition;
            CanExecute = _ => true;
            // The argument is ignored, and each invocation runs ExecutePlugin again.
            ExecuteAsync = _ => ExecutePlugin();
            Key = Key.None;
            Modifiers = ModifierKeys.None;
            Sequence = sequence;
            IsVisible = true;
        }

        private async Task ExecutePlugin()
        {
            // This is awaited before SharedState is read, so the definition below is read only
            // after the sync completes.
            await _selectQueryDefinitionViewModel.Wizard.SyncPages(true);
            // When SharedState holds no query definition, the view model's default definition goes
            // to the dialog.
            var queryDefinition = _selectQueryDefinitionViewModel.SharedState.QueryDefinition ?? _selectQueryDefinitionViewModel.DefaultQueryDefinition;

            // The wizard's current page is cast to INorrorelViewModel and passed as the dialog's
            // second argument. A page of any other type throws InvalidCastException here.
            await _selectQueryDefinitionViewModel.DialogProvider.ShowDialog(new SaveQueryDefinitionViewModel(queryDefinition, _selectQueryDefinitionViewModel.TabManager), (INorrorelViewModel)_selectQueryDefinitionViewModel.Wizard.CurrentPage);
        }
    }
}
