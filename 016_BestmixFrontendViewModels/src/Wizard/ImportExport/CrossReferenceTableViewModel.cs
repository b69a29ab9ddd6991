/*
 * A wizard page that hosts a cross-reference table editor for the configuration held in shared
 * state, and that can act as the wizard's finishing page. OnActivated reloads the editor from the
 * shared configuration only while HasPendingChanges is set. UpdateState marks the shared state,
 * and for import also the preview refresh flag, when the editor is dirty. EvaluatePage blocks
 * navigation while the configuration reports field errors or is invalid. The finish-button texts
 * and FinishFast depend on whether the page serves an import or an export.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Main;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.ImportExport
{
    public class CrossReferenceTableViewModel : WizardPageViewModelBase, IWizardFinisher
    {
        private readonly ISharedConfiguration _sharedState;
        /// <summary>
        /// Selects the import or export wording for the finish buttons and decides whether the
        /// wizard finishes fast.
        /// </summary>
        private readonly bool _isImport;

        private ConfigurationCrossReferenceTableViewModel _notDoubleConfigurationCrossReferenceTableViewModel;

        public override NorrorelTranslateToken DisplayToken
        {
            get { return BestmixToken.Navigation_CrossReferences; }
        }
        
        public ConfigurationCrossReferenceTableViewModel ConfigurationCrossReferenceTableViewModel
        {
            get => _notDoubleConfigurationCrossReferenceTableViewModel;
            private set
            {
                if (Equals(_notDoubleConfigurationCrossReferenceTableViewModel, value))
                {
                    return;
                }

                _notDoubleConfigurationCrossReferenceTableViewModel = value;
                OnPropertyChanged();
            }
        }

        public CrossReferenceTableViewModel(ISharedConfiguration sharedState, NorrorelTranslateToken headerToken, bool isImport, bool useSharedFunctions = false )
        {
            _sharedState = sharedState;
            _isImport = isImport;
            Header = headerToken;
            // The editor is created once here; later, OnActivated only replaces its Entity and
            // re-initializes it.
            ConfigurationCrossReferenceTableViewModel = new ConfigurationCrossReferenceTableViewModel(true, useSharedFunctions); 
        }

        public override async Task OnActivated()
        {
            // Reloads only when flagged, so returning to the page without that flag keeps the
            // editor's current state. The flag is cleared after the reload.
            if (HasPendingChanges)
            {
                ConfigurationCrossReferenceTableViewModel.Entity = _sharedState.Configuration;
                await ConfigurationCrossReferenceTableViewModel.OnInitialized();
                HasPendingChanges = false;
            }
        }
        
        public override Task UpdateState()
        {
            if (ConfigurationCrossReferenceTableViewModel.IsDirty)
            {
                _sharedState.HasPendingChanges = true;
                // Only shared state that also implements ISharedImportExport carries the preview
                // flag, which asks for the import preview to be recomputed from the changed cross
                // references.
                if (_sharedState is ISharedImportExport importState)
                {
                    importState.RefreshPreviewImport = true;
                }
            }
            return Task.CompletedTask;
        }

        public override async Task<bool> EvaluatePage()
        {
            if (!await base.EvaluatePage())
            {
                return false;
            }

            Errors.Clear();

            // Each configuration field error carries a token name, which is resolved back to a
            // translate token for display.
            Errors.AddRange(_sharedState.Configuration.FieldErrors.Select(x => NorrorelTranslateToken.GetByName(x.ErrorTokenName)).ToList());

            if (!_sharedState.Configuration.IsValid)
            {
                return false;
            }

            // A valid configuration still fails if any error was collected above.
            return !Errors.Any();
        }

        public virtual Task<bool> OnFinish()
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// For import, the go-to-finish button shows this page's own name; for export, it shows the
        /// export label.
        /// </summary>
        public NorrorelTranslateToken GoToFinishButtonText => _isImport ? DisplayToken : BestmixToken.UiLabel_Export;

        public NorrorelTranslateToken FinishButtonText => _isImport ? BestmixToken.UiLabel_Import : BestmixToken.UiLabel_Export;

        /// <summary>
        /// Export finishes fast; import does not.
        /// </summary>
        public bool FinishFast => !_isImport;
    }
}
