/*
 * Hosts the composition, consolidated composition and analysis snapshot tabs as child items. It
 * relays each parent event to all three in that fixed order, awaiting one tab before calling the
 * next. The constructor builds one snapshot controller that all tabs share and gives each tab a
 * user template key; the analysis tab also receives the system dry matter nutrient id.
 * OnInitialized builds two form contexts whose value lookup and highlight checkbox call back into
 * the relay methods. While active, it passes a composition value type change from either
 * composition tab to the other.
 */
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.FormulaSnapshot
{
    public class MultiblendFormulaSnapshotViewModel : ViewModelBase
    {
        /// <summary>
        /// Used for template key lookups in the constructor and passed on to the controller.
        /// </summary>
        private readonly RecipeMultiblendViewModelHelper _viewModelHelper;
        /// <summary>
        /// The concrete tab instances are kept alongside the interface properties because the event
        /// subscriptions in AddEventHandlers go through these fields.
        /// </summary>
        private readonly MultiblendFormulaSnapshotCompositionControlViewModel _snapshotCompositionControl;
        private readonly MultiblendFormulaSnapshotConsolidatedCompositionControlViewModel _snapshotConsolidatedCompositionControl;
        private readonly MultiblendFormulaSnapshotAnalysisControlViewModel _snapshotAnalysisControl;
        private bool _hasSolution;
        private int _selectedDimensionId;
        private NorrorelFormContext<MultiblendFormulaSnapshotViewModel> _optionValuesFormContext;
        private NorrorelFormContext<MultiblendFormulaSnapshotViewModel> _optionHighlightFormContext;
        private string _valueOptionName;
        private bool _highLight;

        public MultiblendFormulaSnapshotController SnapshotComparisonController { get; }

        public bool SolutionAvailable
        {
            get => _hasSolution;
            private set
            {
                if (_hasSolution == value) return;
                _hasSolution = value;
                OnPropertyChanged();
            }
        }

        public IMultiblendFormulaCompositionSnapshotTabViewModel SnapshotCompositionControl { get; }
        public IMultiblendFormulaCompositionSnapshotTabViewModel SnapshotConsolidatedCompositionControl { get; }
        public IMultiblendFormulaSnapshotTabViewModel SnapshotAnalysisControl { get; }

        public int SelectedDimensionId
        {
            get => _selectedDimensionId;
            set
            {
                if (_selectedDimensionId == value) return;
                _selectedDimensionId = value;
                OnPropertyChanged();
            }
        }

        public MultiblendFormulaSnapshotViewModel(RecipeMultiblendViewModelHelper viewModelHelper)
        {
            _viewModelHelper = viewModelHelper;
            var settingsHelper = new ApplicationSettings(ClientContext);
            // Read first, so a missing dry matter setting throws InvalidOperationException before
            // any controller or tab is created.
            var dryMatterId = settingsHelper.SystemNutrientDryMatterId
                ?? throw new System.InvalidOperationException("Dry matter nutrient not set");

            // The controller is built with this view model and the helper, and the same instance
            // is handed to all three tabs.
            SnapshotComparisonController = new MultiblendFormulaSnapshotController(this, viewModelHelper);

            _snapshotCompositionControl = new MultiblendFormulaSnapshotCompositionControlViewModel(
                SnapshotComparisonController,
                _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_Edit_FormulaSnapshot_CompositionGrid));
            _snapshotConsolidatedCompositionControl = new MultiblendFormulaSnapshotConsolidatedCompositionControlViewModel(
                SnapshotComparisonController,
                _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_Edit_FormulaSnapshot_ConsolidatedCompositionGrid));
            _snapshotAnalysisControl = new MultiblendFormulaSnapshotAnalysisControlViewModel(
                SnapshotComparisonController,
                dryMatterId,
                _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_Edit_FormulaSnapshot_AnalysisGrid),
                _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_Edit_FormulaSnapshot_AnalysisTypeFilter));

            // Items receives the tabs in this order, and the composition tab starts as the active
            // item.
            Items.Add(_snapshotCompositionControl);
            Items.Add(_snapshotConsolidatedCompositionControl);
            Items.Add(_snapshotAnalysisControl);

            ActiveItem = _snapshotCompositionControl;

            SnapshotCompositionControl = _snapshotCompositionControl;
            SnapshotConsolidatedCompositionControl = _snapshotConsolidatedCompositionControl;
            SnapshotAnalysisControl = _snapshotAnalysisControl;
        }

        /// <summary>
        /// Subscriptions exist only while this view model is active. OnDeactivated removes them, so
        /// each activate and deactivate cycle leaves no extra handler behind.
        /// </summary>
        public override Task OnActivated()
        {
            AddEventHandlers();
            return Task.CompletedTask;
        }

        public override Task OnDeactivated(bool close)
        {
            RemoveEventHandlers();
            return Task.CompletedTask;
        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            // The contexts are built before the defaults are pushed. The defaults then travel
            // through the same relay methods as user edits, so every tab starts with the Value
            // comparison option and with highlighting on.
            CreateAndSetOptionFormContexts();
            await OnValueOptionChanged(BestmixSequenceComparisonValue.Value.Name);
            await OnHighlightCheckboxChanged(true);
        }

        /// <summary>
        /// Each tab call is awaited before the next, so the tabs are notified one at a time in a
        /// fixed order.
        /// </summary>
        public async Task OnAfterSnapshotTaken()
        {
            await SnapshotCompositionControl.OnAfterSnapshotTaken();
            await SnapshotConsolidatedCompositionControl.OnAfterSnapshotTaken();
            await SnapshotAnalysisControl.OnAfterSnapshotTaken();
        }

        /// <summary>
        /// Both composition tabs also receive the recipe id, while the analysis tab gets only
        /// formula and site. Here siteId is a non-nullable int, so a concrete site is always passed
        /// on.
        /// </summary>
        public async Task SelectedRecipeChanged(int recipeId, NorrorelTypedId formulaTypedId, int siteId)
        {
            await SnapshotCompositionControl.OnAfterRecipeSelected(recipeId, formulaTypedId, siteId);
            await SnapshotConsolidatedCompositionControl.OnAfterRecipeSelected(recipeId, formulaTypedId, siteId);
            await SnapshotAnalysisControl.OnAfterRecipeSelected(formulaTypedId, siteId);
        }

        public async Task OnAfterDimensionFilterSelected(int selectedDimensionId)
        {
            await SnapshotCompositionControl.OnAfterDimensionFilterSelected(selectedDimensionId);
            await SnapshotConsolidatedCompositionControl.OnAfterDimensionFilterSelected(selectedDimensionId);
            await SnapshotAnalysisControl.OnAfterDimensionFilterSelected(selectedDimensionId);
        }

        /// <summary>
        /// Also the callback of the value lookup in OptionValuesFormContext. It stores the name on
        /// this view model before relaying it, so the bound lookup and the tabs agree.
        /// </summary>
        private async Task OnValueOptionChanged(string valueOptionName)
        {
            ValueOptionName = valueOptionName;
            await SnapshotCompositionControl.OnValueOptionChanged(valueOptionName);
            await SnapshotConsolidatedCompositionControl.OnValueOptionChanged(valueOptionName);
            await SnapshotAnalysisControl.OnValueOptionChanged(valueOptionName);
        }

        /// <summary>
        /// Also the callback of the checkbox in OptionHighlightFormContext; the flag is stored here
        /// first, then sent to every tab.
        /// </summary>
        private async Task OnHighlightCheckboxChanged(bool highLight)
        {
            HighLight = highLight;
            await SnapshotCompositionControl.OnHighlightCheckboxChanged(highLight);
            await SnapshotConsolidatedCompositionControl.OnHighlightCheckboxChanged(highLight);
            await SnapshotAnalysisControl.OnHighlightCheckboxChanged(highLight);
        }

        public NorrorelFormContext<MultiblendFormulaSnapshotViewModel> OptionValuesFormContext
        {
            get => _optionValuesFormContext;
            private set
            {
                if (Equals(_optionValuesFormContext, value)) return;
                _optionValuesFormContext = value;
                OnPropertyChanged();
            }
        }

        public NorrorelFormContext<MultiblendFormulaSnapshotViewModel> OptionHighlightFormContext
        {
            get => _optionHighlightFormContext;
            private set
            {
                if (Equals(_optionHighlightFormContext, value)) return;
                _optionHighlightFormContext = value;
                OnPropertyChanged();
            }
        }

        public string ValueOptionName
        {
            get => _valueOptionName;
            set
            {
                // string.Equals with two arguments compares ordinally, so only an exact match
                // skips the notification.
                if (string.Equals(_valueOptionName, value)) return;
                _valueOptionName = value;
                OnPropertyChanged();
            }
        }

        public bool HighLight
        {
            get => _highLight;
            set
            {
                if (_highLight == value) return;
                _highLight = value;
                OnPropertyChanged();
            }
        }

        private void CreateAndSetOptionFormContexts()
        {
            // Labels are hidden and the field uses the empty token, so the lookup appears without
            // a caption. Its choices are every BestmixSequenceComparisonValue, and picking one
            // runs OnValueOptionChanged for all tabs.
            var optionValuesFormContext = new NorrorelFormContext<MultiblendFormulaSnapshotViewModel>
            {
                Entity = this,
                ShowLabels = false,
            };
            optionValuesFormContext.AddFieldEnumLookup<MultiblendFormulaSnapshotViewModel, BestmixSequenceComparisonValue>(
                Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken.Empty,
                x => x.ValueOptionName,
                BestmixSequenceComparisonValue.GetAll(),
                OnValueOptionChanged,
                Norrorel.Framework.Enums.DisplayWidth.Thinner, false);

            // Assigned only after its field is added, so the change notification announces a fully
            // configured context.
            OptionValuesFormContext = optionValuesFormContext;

            var optionHighlightFormContext = new NorrorelFormContext<MultiblendFormulaSnapshotViewModel>
            {
                Entity = this,
            };

            optionHighlightFormContext.AddFieldCheckBox(
                BestmixToken.Field_HighlightChangedValues,
                x => x.HighLight,
                OnHighlightCheckboxChanged,
                null);
            OptionHighlightFormContext = optionHighlightFormContext;
        }

        public void Clear()
        {
            // Until OnInitialized has run, Clear leaves every tab untouched.
            if (!IsInitialized) return;
            SnapshotCompositionControl.Clear();
            SnapshotConsolidatedCompositionControl.Clear();
            SnapshotAnalysisControl.Clear();
        }

        public async Task OnResetSnapshots()
        {
            await SnapshotCompositionControl.OnAfterResetSnapshots();
            await SnapshotConsolidatedCompositionControl.OnAfterResetSnapshots();
            await SnapshotAnalysisControl.OnAfterResetSnapshots();
        }

        public async Task OnAfterEntityRefresh()
        {
            await SnapshotCompositionControl.OnAfterEntityRefresh();
            await SnapshotConsolidatedCompositionControl.OnAfterEntityRefresh();
            await SnapshotAnalysisControl.OnAfterEntityRefresh();
        }

        private void AddEventHandlers()
        {
            // Each composition tab's value type change is routed to the other composition tab,
            // keeping the two in step; the analysis tab takes no part.
            _snapshotCompositionControl.OnCompositionValueTypeChanged += OnCompositionValueTypeChanged;
            _snapshotConsolidatedCompositionControl.OnCompositionValueTypeChanged += OnConsolidatedCompositionValueTypeChanged;
        }

        private void RemoveEventHandlers()
        {
            _snapshotCompositionControl.OnCompositionValueTypeChanged -= OnCompositionValueTypeChanged;
            _snapshotConsolidatedCompositionControl.OnCompositionValueTypeChanged -= OnConsolidatedCompositionValueTypeChanged;
        }

        /// <summary>
        /// The handler is async void to match the event signature, so the raising tab gets control
        /// back at the first await and does not wait for the other tab to finish.
        /// </summary>
        private async void OnConsolidatedCompositionValueTypeChanged(object sender, Business.SnapshotCompositionValueTypedChangedEventArgs e)
        {
            await SnapshotCompositionControl.CompositionValueTypeChanged(e.CompositionValueTypeName);
        }

        private async void OnCompositionValueTypeChanged(object sender, Business.SnapshotCompositionValueTypedChangedEventArgs e)
        {
            await SnapshotConsolidatedCompositionControl.CompositionValueTypeChanged(e.CompositionValueTypeName);
        }
    }
}
