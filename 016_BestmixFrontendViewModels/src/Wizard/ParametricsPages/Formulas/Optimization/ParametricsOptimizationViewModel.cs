/*
 * Wizard page that shows parametrics results through a child ParametricsOptimizationDataViewModel
 * and holds the user's display choices: the comparison value option, the highlight flag and the
 * comparison view. On initialization it loads the saved choices, creates the child from the shared
 * state, and builds two form contexts whose change callbacks forward to that child. Each
 * activation rebuilds the child's grids from the shared state's result rows. Later changes to the
 * value option or comparison view are written back to user settings. The page never blocks
 * navigation and closes on finish.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Parametrics;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Caliburn.Micro;
using System;
using System.Threading.Tasks;
using TranslateTokens = Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Wizard.ParametricsPages.Formulas.Optimization
{
    // Manages user-selectable value preferences and visual highlighting for parametrics grids
    public class ParametricsOptimizationViewModel : WizardPageViewModelBase, IParametricsOptimizationShell, IWizardFinisher
    {
        public override NorrorelTranslateToken DisplayToken => _displayToken;

        /// <summary>
        /// The same token serves as both the page header and DisplayToken, which
        /// GoToFinishButtonText also returns.
        /// </summary>
        public ParametricsOptimizationViewModel(SharedOptimizationParametrics sharedState)
        {
            _sharedState = sharedState ?? throw new ArgumentNullException(nameof(sharedState));
            Header = _displayToken = TranslateTokens.BestmixToken.UiLabel_Parametrics;
        }

        private readonly SharedOptimizationParametrics _sharedState;

        /// <summary>
        /// Stays false until OnInitialized has finished, so PersistUserSetting ignores the property
        /// writes made while saved settings are loaded.
        /// </summary>
        private bool _isInitialized;
        private NorrorelTranslateToken _displayToken;

        #region properties
        // 2-way databound properties        
        public NorrorelFormContext<ParametricsOptimizationViewModel> OptionValuesFormContext
        {
            get => field;
            private set
            {
                if (Equals(field, value))
                    return;
                field = value;
                OnPropertyChanged();
            }
        }

        public NorrorelFormContext<ParametricsOptimizationViewModel> OptionHighlightFormContext
        {
            get => field;
            private set
            {
                if (Equals(field, value))
                    return;
                field = value;
                OnPropertyChanged();
            }
        }

        public bool HighLight
        {
            get => field;
            set
            {
                if (field == value)
                    return;
                field = value;
                OnPropertyChanged();
            }
        }

        // In case of an optimization this is a composition value type, in the case of an analysis it is an analysis type
        public string CompositionValueTypeName  
        {
            get => field;
            set
            {
                if (string.Equals(field, value, StringComparison.Ordinal))
                    return;
                field = value;
                OnPropertyChanged();
            }
        }
        public string ComparisonViewToolTip
        {
            get => field;
            private set
            {
                if (string.Equals(field, value, StringComparison.Ordinal))
                    return;
                field = value;
                OnPropertyChanged();
            }
        }
        public ParametricsOptimizationDataViewModel DataViewModel
        {
            get => field;
            set
            {
                if (Equals(field, value))
                    return;
                field = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Stored as plain text. The equality check means assigning the current name neither raises
        /// a change notification nor writes the setting.
        /// </summary>
        public string ValueOptionName
        {
            get => _valueOptionName;
            set
            {
                if (string.Equals(_valueOptionName, value, StringComparison.Ordinal))
                    return;
                _valueOptionName = value;
                OnPropertyChanged();
                PersistUserSetting(UserSettingKey.UserSettingsParametrics_ValueOptionName.Name, value);
            }
        }
        private string _valueOptionName;

        /// <summary>
        /// Persisted as JSON, unlike ValueOptionName. ApplyUserSettings reads it back with
        /// FromJson, so both sides must keep the same format.
        /// </summary>
        public ToggleView ComparisonView
        {
            get => _comparisonView;
            set
            {
                if (_comparisonView == value)
                    return;
                _comparisonView = value;
                OnPropertyChanged();
                PersistUserSetting(UserSettingKey.UserSettingsParametrics_ComparisonView.Name, value.ToJson());
            }
        }
        private ToggleView _comparisonView;
        #endregion

        /// <summary>
        /// A missing comparison view setting becomes the enum's default through GetValueOrDefault.
        /// A missing value option name falls back to the Value entry of
        /// BestmixSequenceComparisonValue.
        /// </summary>
        private void ApplyUserSettings()
        {
            ComparisonView = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsParametrics_ComparisonView.Name).FromJson<ToggleView?>().GetValueOrDefault();
            ValueOptionName = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsParametrics_ValueOptionName.Name) ?? BestmixSequenceComparisonValue.Value.Name;    
        }

        private void PersistUserSetting(string key, string value)
        {
            // Dont save user settings if we are still initializing, only after that,
            // since all user setting changes before the initialize are simply initialization actions
            if (!_isInitialized) 
                return;
            UserSettingsService.Data.SetValueForKey(key, value, false);
        }

        /// <summary>
        /// The order of steps matters. Settings are applied while _isInitialized is still false, so
        /// they are not saved back. DataViewModel must exist before the form contexts, because
        /// their callbacks forward to it. The flag is set last, so only changes made after setup
        /// are saved.
        /// </summary>
        public override async Task OnInitialized()
        {
            ApplyUserSettings();
            
            HighLight = true;            
            ComparisonViewToolTip = (string) TranslateTokens.BestmixToken.Tooltip_View;
            
            // The same child instance is both the shown item and the target of SetVisualValues,
            // HighlightCheckboxChanged and OnActivated.
            ActiveItem = DataViewModel = new ParametricsOptimizationDataViewModel(_sharedState, this);             
            await InitializeFormContexts();
            
            _isInitialized = true;
        }

        private async Task InitializeFormContexts()
        { 
            OptionValuesFormContext = CreateOptionValuesFormContext();
            OptionHighlightFormContext = CreateOptionHighlightFormContext();
            
            // Nothing here is awaited for real, so the method completes synchronously.
            await Task.CompletedTask;
        }

        private NorrorelFormContext<ParametricsOptimizationViewModel> CreateOptionValuesFormContext()
        {           
            var formContext = new NorrorelFormContext<ParametricsOptimizationViewModel>();
            // When the user picks an option, the lookup callback passes the current
            // CompositionValueTypeName and the chosen name to DataViewModel. It then returns true
            // to accept the change.
            formContext.AddFieldEnumLookup(NorrorelTranslateToken.Empty, vm => vm.ValueOptionName, BestmixSequenceComparisonValue.GetAll(), (arg) =>
                {
                    SetVisualValues(CompositionValueTypeName, arg);
                    return Task.FromResult(true);
                }, DisplayWidth.W150);
            formContext.ShowLabels = false;

            // Points the form's bound expressions, such as vm.ValueOptionName, at this instance.
            formContext.DynamicEntity = () => this;
            return formContext;            
        }

        private NorrorelFormContext<ParametricsOptimizationViewModel> CreateOptionHighlightFormContext()
        {            
            var formContext = new NorrorelFormContext<ParametricsOptimizationViewModel>();
            // Toggling the box updates HighLight and calls HighlightCheckboxChanged, which hands
            // the new value to the child view model.
            formContext.AddFieldCheckBox(TranslateTokens.BestmixToken.Field_HighlightChangedValues, vm => vm.HighLight, HighlightCheckboxChanged);

            formContext.DynamicEntity = () => this;
            return formContext;
        }

        private void SetVisualValues(string valueTypeName, string valueOptionName)
        {
            DataViewModel.SetVisualValues(valueTypeName, valueOptionName);            
        }

        private Task HighlightCheckboxChanged(bool value)
        {            
            return DataViewModel.HighlightCheckboxChanged(value);            
        }

        /// <summary>
        /// Reads OptimizationParametricsRows on every activation, so the shared state must have
        /// that result set first. DataViewModel must also already exist from OnInitialized.
        /// </summary>
        public override async Task OnActivated()
        {                        
            await DataViewModel.InitializeGridContexts(_sharedState.OptimizationParametricsRows);           
        }

        public override Task<bool> EvaluatePage()
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// Goes through the ComparisonView setter, so after initialization a new view is also saved
        /// to user settings.
        /// </summary>
        public void SwitchView(ToggleView view)
        {
            ComparisonView = view;
        }
        
        /// <summary>
        /// Called when the wizard finish is requested.
        /// Return true to close; false to remain open.
        /// </summary>
        public virtual Task<bool> OnFinish()
        {
            return Task.FromResult(true);
        }

        public NorrorelTranslateToken GoToFinishButtonText => DisplayToken;

        public NorrorelTranslateToken FinishButtonText => NorrorelTranslateToken.Button_Close;
        
        public bool FinishFast => false;
    }
}
