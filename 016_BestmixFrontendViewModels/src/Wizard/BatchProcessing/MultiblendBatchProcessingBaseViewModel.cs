/*
 * Drives an abstract wizard page that loads batch-processing rows for multiblend recipes, shows
 * them in a navigation grid and a processing grid, and writes single value changes back into those
 * rows. OnInitialized reads the user setting for ProcessingUserSettingKey, builds the optional
 * form contexts from flags set beforehand, syncs the multiblend shared state and indexes the
 * current dimension's recipe formulas by Id. OnActivated recalculates the rows through a shared
 * function on first activation or when the shared configuration reports pending changes, then
 * rebuilds both grids through ViewChanged. Derived classes supply the two shared functions, the
 * grid builders and Save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.DomainTypes;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing
{
    /// <summary>
    /// Derived classes choose the row type and fill in the two shared-function keys, both grid
    /// factories and Save; the finish and save members here are fixed defaults.
    /// </summary>
    public abstract class MultiblendBatchProcessingBaseViewModel<TBatchProcessingRow> : WizardPageViewModelBase, IWizardFinisher, ICanSave
    where TBatchProcessingRow : BatchProcessingRowBase
    {
        /// <summary>
        /// Synced in OnInitialized, which also reads the current dimension's formulas from it.
        /// </summary>
        protected readonly RecipeMultiblendSharedState _multiblendSharedState;
        
        #region fields
        /// <summary>
        /// Must be assigned before OnInitialized, which uses it to get or create
        /// ProcessingUserSetting.
        /// </summary>
        private NorrorelUserSettingKey _processingUserSettingKey;
        /// <summary>
        /// The first entry's Name becomes the starting ViewOptionName; a null or empty list means
        /// no view selector is built.
        /// </summary>
        private List<NorrorelDomainType> _optionViewDomainTypes;
        /// <summary>
        /// Read only in CreateFormContexts during OnInitialized, so setting it later does not add
        /// the unit field.
        /// </summary>
        private bool _showUnit;
        private bool _showCustomDropDown;
        private AuditTrailReasonForChange _reasonForChange;
        #endregion fields

        /// <summary>
        /// Supplies the Configuration sent to both shared functions and the HasPendingChanges flag
        /// that OnActivated reads and clears.
        /// </summary>
        protected readonly ISharedConfiguration _sharedState;
        /// <summary>
        /// Set by the first ViewChanged or OnActivated run; until then ViewChanged forces the
        /// navigation grid to refresh its data.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// Defaults to true, so the processing grid is exposed through ProcessingGridWithNavigation
        /// unless a subclass turns this off.
        /// </summary>
        private bool _hasNavigationGrid = true;
        
        #region properties
        /// <summary>
        /// Run with the configuration; its JSON result must deserialize to a list of
        /// TBatchProcessingRow.
        /// </summary>
        protected abstract NorrorelSharedFunction CalculateBatchProcessingRows { get; }
        protected abstract NorrorelSharedFunction SetBatchProcessingValue { get; }

        public NorrorelUserSettingKey ProcessingUserSettingKey
        {
            get => _processingUserSettingKey;
            set
            {
                if (Equals(_processingUserSettingKey, value))
                    return;
                _processingUserSettingKey = value;
                OnPropertyChanged(nameof(ProcessingUserSettingKey));
            }
        }

        public List<NorrorelDomainType> OptionViewDomainTypes
        {
            get => _optionViewDomainTypes;
            set
            {
                if (Equals(_optionViewDomainTypes, value))
                    return;
                _optionViewDomainTypes = value;
                OnPropertyChanged(nameof(OptionViewDomainTypes));
            }
        }

        public bool ShowUnit
        {
            get => _showUnit;
            set
            {
                if (_showUnit == value)
                    return;
                _showUnit = value;
                OnPropertyChanged(nameof(ShowUnit));
            }
        }

        public bool ShowCustomDropDown
        {
            get => _showCustomDropDown;
            set
            {
                if (_showCustomDropDown == value)
                    return;
                _showCustomDropDown = value;
                OnPropertyChanged(nameof(ShowCustomDropDown));
            }
        }
        
        public AuditTrailReasonForChange ReasonForChange
        {
            get => _reasonForChange;
            set
            {
                if (Equals(_reasonForChange, value))
                    return;
                _reasonForChange = value;
                OnPropertyChanged(nameof(ReasonForChange));
            }
        }
        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Processing;
        public Configuration Configuration => _sharedState?.Configuration;

        /// <summary>
        /// Both derived grid properties depend on this flag, so both raise change notifications
        /// along with it.
        /// </summary>
        public bool HasNavigationGrid
        {
            get => _hasNavigationGrid;
            set
            {
                if (_hasNavigationGrid == value)
                    return;
                _hasNavigationGrid = value;
                OnPropertyChanged(nameof(ProcessingGridWithNavigation));
                OnPropertyChanged(nameof(ProcessingGridWithoutNavigation));
                OnPropertyChanged(nameof(HasNavigationGrid));
            }
        }
        #endregion properties

        protected MultiblendBatchProcessingBaseViewModel(
            ISharedConfiguration sharedState,
            RecipeMultiblendSharedState multiblendSharedState)
        {
            _sharedState = sharedState;
            _multiblendSharedState = multiblendSharedState;
            // Starts as an empty reason object, so bindings do not see null.
            ReasonForChange = new AuditTrailReasonForChange();
        }

        /// <summary>
        /// Form contexts are built before the awaited calls, so the ShowUnit, ShowCustomDropDown
        /// and OptionViewDomainTypes values set before this point decide which fields exist.
        /// </summary>
        public override async Task OnInitialized()
        {
            ProcessingUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(ProcessingUserSettingKey);
            CreateFormContexts();
            await _multiblendSharedState.SyncDataForOptimization();
            var dimensionData = await _multiblendSharedState.Dimensions.GetDimensionData(_multiblendSharedState.CurrentDimensionId);
            // Only formulas flagged IsRecipe are kept; for formulas 3 (recipe), 4 (not a recipe)
            // and 7 (recipe) the result holds keys 3 and 7. ToDictionary throws if two recipes
            // share an Id.
            FormulaDataByRecipeId = dimensionData.Formulas.Values.Where(x => x.IsRecipe)
                .ToDictionary(x => x.Id, x => x);
            await base.OnInitialized();
        }

        private void CreateFormContexts()
        {
            if (OptionViewDomainTypes != null && OptionViewDomainTypes.Any())
                OptionViewContext = CreateOptionViewContext();
            
            if (ShowUnit)
                UnitContext = CreateUnitContext();
            
            if (ShowCustomDropDown)
                CustomFieldViewContext = CreateCustomFieldViewContext();
        }

        private INorrorelFormContext CreateOptionViewContext()
        {
            // Gives the lookup a starting value; OnActivated later passes this name to
            // ViewChanged.
            ViewOptionName = OptionViewDomainTypes.First().Name;
            // A list containing either production property type gets the wider 300 width, because
            // those names may need more room; any other list gets 150.
            DisplayWidth displayWidth = OptionViewDomainTypes.Any(x =>
                    x == BestmixDomainType.RecipeProductionProperty ||
                    x == BestmixDomainType.IngredientProductionProperty)
                ? DisplayWidth.Width300
                : DisplayWidth.Width150;

            NorrorelFormContext<MultiblendBatchProcessingBaseViewModel<TBatchProcessingRow>> formContext = new();
            // Binds the lookup to ViewOptionName and calls ViewChanged whenever the user picks
            // another entry.
            formContext
                .AddFieldEnumLookup(
                    BestmixToken.UILabel_ViewPer,
                    x => x.ViewOptionName,
                    OptionViewDomainTypes,
                    ViewChanged,
                    displayWidth,
                    false);
            formContext.Entity = this;
            formContext.LabelWidth = 100;
            return formContext;
        }

        /// <summary>
        /// Both grids are set to null first, so bindings drop the old grids before the new ones are
        /// assigned. The first call builds the navigation grid with refreshData true; later calls
        /// refresh only while the shared configuration still has pending changes.
        /// </summary>
        protected virtual async Task ViewChanged(string viewOptionName)
        {
            ViewOptionName = viewOptionName;
            NavigationGridContext = null;
            ProcessingGridContext = null;
            if (!_isInitialized)
            {
                NavigationGridContext = SetNavigationGridContext(true);
                _isInitialized = true;
            }
            else 
                NavigationGridContext = SetNavigationGridContext(_sharedState.HasPendingChanges);
            
            // Compiles and invokes the DynamicItems expression and selects its first item, or null
            // when it yields nothing, as both the current and the selected item.
            if (NavigationGridContext != null)
                NavigationGridContext.CurrentItem = NavigationGridContext.SelectedItem = NavigationGridContext.DynamicItems.Compile().Invoke().Cast<object>().FirstOrDefault();
            // Built after the navigation selection is set, so the selection is already in place
            // when the derived factory runs.
            ProcessingGridContext = await SetProcessingGridContext();
        }
        
        /// <summary>
        /// refreshData is true on the first build and while pending changes remain; otherwise it is
        /// false.
        /// </summary>
        protected abstract INorrorelGridContext SetNavigationGridContext(bool refreshData);
        protected abstract Task<INorrorelGridContext> SetProcessingGridContext();
        public abstract Task<bool> Save();
        
        private INorrorelFormContext CreateUnitContext()
        {
            WorkingDataSet dataSet = new(ClientContext);
            // Unit is null when the working data set has no unit system.
            Unit = dataSet.UnitSystem?.CompositionUnit;
            NorrorelFormContext<MultiblendBatchProcessingBaseViewModel<TBatchProcessingRow>> formContext = new();
            // Display-only field showing the unit's description; the user cannot edit it.
            formContext.AddFieldText(BestmixToken.Field_Unit, x => x.Unit.DescriptionOrNoDescription, DisplayWidth.Width150)
                .WithIsOneWayBinding()
                .WithIsReadOnly(true);
            formContext.Entity = this;
            formContext.LabelWidth = 100;
            return formContext;
        }

        /// <summary>
        /// Returns null by default; override it to supply the form shown when ShowCustomDropDown is
        /// set.
        /// </summary>
        public virtual INorrorelFormContext CreateCustomFieldViewContext() => null;
        
        #region methods
        /// <summary>
        /// The first activation calculates rows; ViewChanged then forces a refresh and marks the
        /// page initialized. A later activation with no pending changes only runs ViewChanged,
        /// which rebuilds both grids from the existing rows with refreshData false.
        /// </summary>
        public override async Task OnActivated()
        {
            await base.OnActivated();
            if (_sharedState.HasPendingChanges
                || !_isInitialized)
            {
                // The busy indicator covers only the row calculation and is disposed before the
                // grids are rebuilt.
                using (new BusyIndicator(this, ProcessingGridContext))
                {
                    await ExecuteCalculateBatchProcessingRows();
                }
                await ViewChanged(ViewOptionName);
                // Cleared only after ViewChanged, so the rebuild still sees pending changes and
                // refreshes the navigation data.
                _sharedState.HasPendingChanges = false;
                _isInitialized = true;
            }
            else
            {
                await ViewChanged(ViewOptionName);
            }
        }

        public virtual async Task ExecuteCalculateBatchProcessingRows()
        {
            // Replaces the whole row list with the deserialized result instead of merging it.
            BaseProcessingRows = (await ExecuteSharedFunction(CalculateBatchProcessingRows, _sharedState.Configuration))
                .Result.Json.FromJson<List<TBatchProcessingRow>>();
            // Each freshly loaded row takes its own snapshot right after loading.
            BaseProcessingRows.ForEach(x => {x.SetSnapshot(); });
        }

        /// <summary>
        /// Sends one value change through the shared function and merges the returned rows into the
        /// loaded rows by Id. For loaded rows 1, 2 and 3 and returned rows 2 and 5, row 2 is
        /// overwritten, row 5 is ignored, and rows 1 and 3 are unchanged.
        /// </summary>
        public async Task SetValueBatchProcessing(FunctionArgument args)
        {
            FunctionResponse response = await ExecuteSharedFunction(SetBatchProcessingValue, Configuration, args);

            var newRows = response.Result.Json.FromJson<List<TBatchProcessingRow>>();
            // ToDictionary throws if two loaded rows share an Id; it needs BaseProcessingRows to
            // be loaded already.
            var existingRowsById = BaseProcessingRows.ToDictionary(x => x.Id);
            foreach (var newRow in newRows)
            {
                TBatchProcessingRow existing = existingRowsById.GetValueForKey(newRow.Id);
                existing?.OverwriteFrom(newRow, false);
            }
        }
        
        /// <summary>
        /// Does nothing and finishes at once; derived classes can override it.
        /// </summary>
        public virtual Task<bool> OnFinish() => Task.FromResult(true);
        #endregion methods
        public NorrorelTranslateToken GoToFinishButtonText => BestmixToken.UILabel_Processing;
        public NorrorelTranslateToken FinishButtonText => NorrorelTranslateToken.Button_WizardFinish;
        /// <summary>
        /// The page never finishes fast and always reports that it can save.
        /// </summary>
        public bool FinishFast => false;
        public bool CanSave => true;
        #region properties

        public INorrorelFormContext OptionViewContext
        {
            get => _optionViewContext;

            set
            {
                if (Equals(_optionViewContext, value))
                    return;
                _optionViewContext = value;
                OnPropertyChanged(nameof(OptionViewContext));
            }
        }

        public INorrorelFormContext UnitContext
        {
            get => _unitContext;

            set
            {
                if (Equals(_unitContext, value))
                    return;
                _unitContext = value;
                OnPropertyChanged(nameof(UnitContext));
            }
        }

        public INorrorelFormContext CustomFieldViewContext
        {
            get => _customFieldViewContext;

            set
            {
                if (Equals(_customFieldViewContext, value))
                    return;
                _customFieldViewContext = value;
                OnPropertyChanged(nameof(CustomFieldViewContext));
            }
        }

        public INorrorelGridContext NavigationGridContext
        {
            get => _navigationGridContext;

            set
            {
                if (Equals(_navigationGridContext, value))
                    return;
                _navigationGridContext = value;
                OnPropertyChanged(nameof(NavigationGridContext));
            }
        }

        /// <summary>
        /// The two derived grid properties read this value, so they are notified on every change.
        /// </summary>
        public INorrorelGridContext ProcessingGridContext
        {
            get => _processingGridContext;

            set
            {
                if (Equals(_processingGridContext, value))
                    return;
                _processingGridContext = value;
                OnPropertyChanged(nameof(ProcessingGridWithNavigation));
                OnPropertyChanged(nameof(ProcessingGridWithoutNavigation));
                OnPropertyChanged(nameof(ProcessingGridContext));
            }
        }

        /// <summary>
        /// Equality is by reference, so only a new list raises the notification; changes to rows
        /// inside the list do not.
        /// </summary>
        public List<TBatchProcessingRow> BaseProcessingRows
        {
            get => _baseProcessingRow;

            set
            {
                if (Equals(_baseProcessingRow, value))
                    return;
                _baseProcessingRow = value;
                OnPropertyChanged(nameof(BaseProcessingRows));
            }
        }

        public IControlUserSetting ProcessingUserSetting
        {
            get => _processingUserSetting;

            set
            {
                if (Equals(_processingUserSetting, value))
                    return;
                _processingUserSetting = value;
                OnPropertyChanged(nameof(ProcessingUserSetting));
            }
        }

        public ListUnit Unit
        {
            get => _unit;

            set
            {
                if (Equals(_unit, value))
                    return;
                _unit = value;
                OnPropertyChanged(nameof(Unit));
            }
        }

        private string _viewOptionName;
        private INorrorelGridContext _navigationGridContext;
        private INorrorelGridContext _processingGridContext;
        private List<TBatchProcessingRow> _baseProcessingRow;
        private IControlUserSetting _processingUserSetting;
        private INorrorelFormContext _optionViewContext;
        private INorrorelFormContext _unitContext;
        private ListUnit _unit;
        private INorrorelFormContext _customFieldViewContext;
        /// <summary>
        /// At most one of these two returns the grid. When HasNavigationGrid is true, the first
        /// returns ProcessingGridContext and the second returns null; when it is false, the roles
        /// swap.
        /// </summary>
        public INorrorelGridContext ProcessingGridWithNavigation => HasNavigationGrid ? ProcessingGridContext : null;
        public INorrorelGridContext ProcessingGridWithoutNavigation => !HasNavigationGrid ? ProcessingGridContext : null;

        public string ViewOptionName
        {
            get => _viewOptionName;

            set
            {
                // Uses an ordinal, case-sensitive comparison, so names differing only in case
                // count as a change.
                if (string.Equals(_viewOptionName, value))
                    return;
                _viewOptionName = value;
                OnPropertyChanged(nameof(ViewOptionName));
            }
        }

        /// <summary>
        /// Filled in OnInitialized with recipe formulas keyed by Id, for the derived grids to look
        /// up.
        /// </summary>
        public Dictionary<int, FormulaData> FormulaDataByRecipeId
        {
            get => _formulaDataByRecipeId;
            set
            {
                if (Equals(_formulaDataByRecipeId, value))
                    return;
                _formulaDataByRecipeId = value;
                OnPropertyChanged(nameof(FormulaDataByRecipeId));
            }
        }

        private Dictionary<int, FormulaData> _formulaDataByRecipeId;
        #endregion
    }
}
