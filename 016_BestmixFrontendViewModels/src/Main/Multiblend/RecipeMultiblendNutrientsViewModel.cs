/*
 * Runs the nutrients tab of a multiblend recipe editor. It loads overview rows through a shared
 * controller and orders them by a sequence taken from the chosen nutrient selection table, or from
 * all sequenced nutrients when none is chosen. While a solution exists, it also feeds detail rows
 * for the selected nutrient into a detail view model. A view filter and a value-type filter are
 * combined into one fixed grid filter and saved in user settings. Work that cannot run because the
 * part is not initialized or not active is recorded in flags and done later in OnActivated or
 * OnViewLoaded.
 */
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Business.Helpers;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Main.Multiblend.NutrientDetail;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;
using Bestmix.Frontend.ViewModels.Wizard;
using Bestmix.Frontend.ViewModels.Wizard.ParametricsPages.Multiblend.Optimization;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend
{
    /// <summary>
    /// Edit-view part over a RecipeMultiblend. The surrounding editor calls its public On... and
    /// ...Changed methods to pass in solution, filter and selection-table changes; the lifecycle
    /// overrides then decide whether to refresh now or defer.
    /// </summary>
    public sealed class RecipeMultiblendNutrientsViewModel : EditViewModelPartBase<RecipeMultiblend>, IHasNutrientSelectionTable
    {
        private readonly RecipeMultiblendViewModelHelper _viewModelHelper;

        /// <summary>
        /// Grid layout key, resolved to a per-template key only when the grid context is built in
        /// CreateNutrientsContext.
        /// </summary>
        private readonly NorrorelUserSettingKey _analysisGridSettingKey;
        /// <summary>
        /// Key under which OnNutrientTypeFilterFieldsEdited stores the selected value types as a
        /// JSON array of names.
        /// </summary>
        private readonly NorrorelUserSettingKey _nutrientTypeFilterSettingKey;
        /// <summary>
        /// Key under which the chosen view filter name is stored; OnInitialized reads it back and
        /// falls back to the All name when nothing is stored.
        /// </summary>
        private readonly NorrorelUserSettingKey _nutrientViewFilterSettingKey;

        /// <summary>
        /// Dry matter nutrient id. ApplyNutrientFilters adds it as an OR term to both filter
        /// groups, so the dry matter row stays visible whatever view or value types are chosen.
        /// </summary>
        private readonly int _dryMatterId;

        // special FilterField
        private NorrorelMenuFilterButton _nutrientFilterButton;
        /// <summary>
        /// True while rows and the sequence are being replaced. SelectedNutrientChanged returns
        /// early while it is set, so grid selection changes during a rebuild do not each trigger a
        /// detail load; EnsureSelectedItem then loads the detail once.
        /// </summary>
        private bool _disableRefreshDetail;
        /// <summary>
        /// Set by RefreshOnNextActivate after initialization; OnActivated runs
        /// RefreshNutrientDetails and clears it, but only when a solution is available.
        /// </summary>
        private bool _refreshDetailsOnActivated;
        /// <summary>
        /// Set by RefreshOnNextActivate before initialization; OnViewLoaded consumes it.
        /// </summary>
        private bool _refreshDetailsOnViewLoaded;
        /// <summary>
        /// Set when a selection table arrives while the part is inactive; OnActivated applies the
        /// table's sequence and clears the flag.
        /// </summary>
        private bool _applyNutrientSelectionTableOnActivate;

        /// <summary>
        /// The order matters: the user setting keys and application settings are read first, then
        /// the controller is created with this view model, and that same controller instance is
        /// handed to the detail view model. CalculateWithSwingConstraints is read from the entity
        /// only once, here.
        /// </summary>
        public RecipeMultiblendNutrientsViewModel(RecipeMultiblendViewModelHelper viewModelHelper, RecipeMultiblendExtraInformationViewModel extraInformationViewModel,
            bool showCompareWithPreviousSolutionColumns, bool showCompareAnalysisWithProductionColumns,
            bool showSwingConstraintColumns, bool showSwingActiveColumn,
            bool showRootMinMaxColumns, bool rootMinMaxEditable)
        {
            _viewModelHelper = viewModelHelper;
            _analysisGridSettingKey = UserSettingKey.Multiblend_Nutrients_NutrientGrid;
            _nutrientTypeFilterSettingKey = _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_Edit_Nutrients_NutrientTypeFilter);
            _nutrientViewFilterSettingKey = _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_Edit_Nutrients_NutrientViewFilter);
            NutrientsLayoutControlUserSettingKey = UserSettingKey.Multiblend_Nutrients_LayoutControl;
            NutrientsExtraInfoLayoutControlUserSettingKey = UserSettingKey.Multiblend_NutrientsExtraInfo_LayoutControl;

            ExtraInformationViewModel = extraInformationViewModel;

            // Starts at -1. OnAfterDimensionFilterSelected later overwrites it with whatever id it
            // is given.
            DimensionIdForFilter = -1;

            var applicationSettings = new ApplicationSettings(ClientContext);
            int? externalConstraintId = applicationSettings.ReferenceExternalConstraintId;

            // Nullable.Value throws when the setting is null, so this view model can only be built
            // when a dry matter nutrient is configured. The detail view model below receives the
            // nullable form instead.
            _dryMatterId = applicationSettings.SystemNutrientDryMatterId.Value;

            NutrientsController = new MultiblendNutrientsController(this, viewModelHelper, externalConstraintId);
            NutrientDetailViewModel = new MultiblendNutrientDetailControlViewModel(
                NutrientsController,
                _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_Nutrients_NutrientDetailGrid),
                _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_Edit_Formulas_AnalysisViewFilter),
                showCompareWithPreviousSolutionColumns,
                showCompareAnalysisWithProductionColumns,
                showSwingConstraintColumns, showSwingActiveColumn,
                _viewModelHelper.Entity.CalculateWithSwingConstraints,
                applicationSettings.SystemNutrientDryMatterId,
                showRootMinMaxColumns, rootMinMaxEditable);
        }

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Nutrients;

        /// <summary>
        /// Single source of rows, detail rows, analysis calculation and selection-table handling;
        /// shared with NutrientDetailViewModel.
        /// </summary>
        public IMultiblendNutrientsController NutrientsController { get; }

        private RecipeMultiblendExtraInformationViewModel _extraInformationViewModel;

        public RecipeMultiblendExtraInformationViewModel ExtraInformationViewModel
        {
            get => _extraInformationViewModel;
            set
            {
                if (Equals(_extraInformationViewModel, value))
                {
                    return;
                }
                _extraInformationViewModel = value;
                OnPropertyChanged(nameof(ExtraInformationViewModel));
            }
        }

        private bool _solutionAvailable;

        /// <summary>
        /// Set only through SolutionAvailabilityChanged. When false, SelectedNutrientChanged does
        /// nothing and refreshes skip EnsureSelectedItem, so the detail view stays as it was.
        /// </summary>
        public bool SolutionAvailable
        {
            get => _solutionAvailable;
            private set
            {
                if (_solutionAvailable == value)
                {
                    return;
                }
                _solutionAvailable = value;
                OnPropertyChanged(nameof(SolutionAvailable));
            }
        }

        private int _siteIdForFilter;

        /// <summary>
        /// -1 means no site restriction: OnAfterSiteFilterSelected then adds no filter field, and
        /// the parametrics wizard passes a null site.
        /// </summary>
        public int SiteIdForFilter
        {
            get => _siteIdForFilter;
            set
            {
                if (_siteIdForFilter == value)
                {
                    return;
                }
                _siteIdForFilter = value;
                OnPropertyChanged(nameof(SiteIdForFilter));
            }
        }

        private int _dimensionIdForFilter;

        public int DimensionIdForFilter
        {
            get => _dimensionIdForFilter;
            set
            {
                if (_dimensionIdForFilter == value)
                {
                    return;
                }
                _dimensionIdForFilter = value;
                OnPropertyChanged(nameof(DimensionIdForFilter));
            }
        }

        /// <summary>
        /// Replaced by a new context on every InitializeNutrients, which also drops any sorting and
        /// selection held by the old one.
        /// </summary>
        private NorrorelGridContext<RecipeMultiblendNutrientOverviewRow> _nutrientsContext;

        public NorrorelGridContext<RecipeMultiblendNutrientOverviewRow> NutrientsContext
        {
            get => _nutrientsContext;
            private set
            {
                if (Equals(_nutrientsContext, value))
                {
                    return;
                }
                _nutrientsContext = value;
                OnPropertyChanged(nameof(NutrientsContext));
            }
        }

        private RecipeMultiblendNutrientOverviewRowCollection _nutrients;

        /// <summary>
        /// Read lazily by the grid through DynamicItems, so assigning a new collection does not
        /// require rebuilding NutrientsContext.
        /// </summary>
        public RecipeMultiblendNutrientOverviewRowCollection Nutrients
        {
            get => _nutrients;
            private set
            {
                if (Equals(_nutrients, value))
                {
                    return;
                }
                _nutrients = value;
                OnPropertyChanged(nameof(Nutrients));
            }
        }

        private NorrorelSequencer<RecipeMultiblendNutrientOverviewRow, int> _nutrientContextSequencer;

        /// <summary>
        /// Rebuilt each time the sequence changes and read by the grid through DynamicSequencer; it
        /// orders rows by their SequenceId following NutrientSequence.
        /// </summary>
        public NorrorelSequencer<RecipeMultiblendNutrientOverviewRow, int> NutrientContextSequencer
        {
            get => _nutrientContextSequencer;
            private set
            {
                if (Equals(_nutrientContextSequencer, value))
                {
                    return;
                }
                _nutrientContextSequencer = value;
                OnPropertyChanged(nameof(NutrientContextSequencer));
            }
        }

        private List<int> _nutrientSequence;

        /// <summary>
        /// Ordered sequence ids. It drives the grid order and picks the fallback selection in
        /// EnsureSelectedItem.
        /// </summary>
        public List<int> NutrientSequence
        {
            get => _nutrientSequence;
            set
            {
                if (Equals(_nutrientSequence, value))
                {
                    return;
                }
                _nutrientSequence = value;
                OnPropertyChanged(nameof(NutrientSequence));
            }
        }

        private int _selectedNutrientSequenceId;

        /// <summary>
        /// 0 means nothing selected yet. The value survives row reloads so EnsureSelectedItem can
        /// select the same row again after a refresh.
        /// </summary>
        public int SelectedNutrientSequenceId
        {
            get => _selectedNutrientSequenceId;
            private set
            {
                if (_selectedNutrientSequenceId == value)
                {
                    return;
                }
                _selectedNutrientSequenceId = value;
                OnPropertyChanged(nameof(SelectedNutrientSequenceId));
            }
        }

        private int _selectedNutrientId;

        /// <summary>
        /// Together with SelectedNutrientConstraintType, this identifies the row shown in the
        /// detail. OnNutrientConstraintValueChanged and OnNutrientSwingActiveValueChanged compare
        /// against it to decide whether the displayed detail is affected.
        /// </summary>
        public int SelectedNutrientId
        {
            get => _selectedNutrientId;
            private set
            {
                if (_selectedNutrientId == value)
                {
                    return;
                }
                _selectedNutrientId = value;
                OnPropertyChanged(nameof(SelectedNutrientId));
            }
        }

        private BestmixFormulaNutrientValueType _selectedNutrientConstraintType;

        public BestmixFormulaNutrientValueType SelectedNutrientConstraintType
        {
            get => _selectedNutrientConstraintType;
            private set
            {
                if (Equals(_selectedNutrientConstraintType, value))
                {
                    return;
                }
                _selectedNutrientConstraintType = value;
                OnPropertyChanged(nameof(SelectedNutrientConstraintType));
            }
        }

        public NorrorelUserSettingKey NutrientsLayoutControlUserSettingKey { get; }

        public NorrorelUserSettingKey NutrientsExtraInfoLayoutControlUserSettingKey { get; }

        private IControlUserSetting _nutrientsLayoutControlUserSetting;

        public IControlUserSetting NutrientsLayoutControlUserSetting
        {
            get => _nutrientsLayoutControlUserSetting;
            private set
            {
                if (Equals(_nutrientsLayoutControlUserSetting, value))
                {
                    return;
                }
                _nutrientsLayoutControlUserSetting = value;
                OnPropertyChanged(nameof(NutrientsLayoutControlUserSetting));
            }
        }

        private IControlUserSetting _nutrientsExtraInfoLayoutControlUserSetting;

        public IControlUserSetting NutrientsExtraInfoLayoutControlUserSetting
        {
            get => _nutrientsExtraInfoLayoutControlUserSetting;
            private set
            {
                if (Equals(_nutrientsExtraInfoLayoutControlUserSetting, value))
                {
                    return;
                }
                _nutrientsExtraInfoLayoutControlUserSetting = value;
                OnPropertyChanged(nameof(NutrientsExtraInfoLayoutControlUserSetting));
            }
        }

        // Analysis Filter
        private NutrientSelectionTableSelectionValueCollection _possibleNutrientSelectionTables;

        /// <summary>
        /// Filled from the controller in InitializeNutrients. The selection-table form context is
        /// built from a separate list that the helper takes from the project template.
        /// </summary>
        public NutrientSelectionTableSelectionValueCollection PossibleNutrientSelectionTables
        {
            get => _possibleNutrientSelectionTables;
            private set
            {
                if (Equals(_possibleNutrientSelectionTables, value))
                {
                    return;
                }
                _possibleNutrientSelectionTables = value;
                OnPropertyChanged(nameof(PossibleNutrientSelectionTables));
            }
        }

        private ListNutrientSelectionTable _nutrientSelectionTable;
        /// <summary>
        /// Null means no table. In that case rows are loaded without a table id, all sequenced
        /// nutrient ids are used, and the empty-state callback only reports NoResults when grid
        /// filters are active.
        /// </summary>
        public ListNutrientSelectionTable NutrientSelectionTable
        {
            get => _nutrientSelectionTable;
            set
            {
                if (Equals(_nutrientSelectionTable, value))
                {
                    return;
                }
                _nutrientSelectionTable = value;
                OnPropertyChanged(nameof(NutrientSelectionTable));
            }
        }

        private bool _mandatoryNst;
        /// <summary>
        /// Taken from the controller's template setting on every InitializeNutrients.
        /// </summary>
        public bool MandatoryNST
        {
            get => _mandatoryNst;
            set
            {
                if (_mandatoryNst == value)
                {
                    return;
                }
                _mandatoryNst = value;
                OnPropertyChanged(nameof(MandatoryNST));
            }
        }

        private INorrorelFormContext _nutrientSelectionTableFormContext;
        public INorrorelFormContext NutrientSelectionTableFormContext
        {
            get => _nutrientSelectionTableFormContext;
            private set
            {
                if (Equals(_nutrientSelectionTableFormContext, value))
                {
                    return;
                }
                _nutrientSelectionTableFormContext = value;
                OnPropertyChanged(nameof(NutrientSelectionTableFormContext));
            }
        }

        // Analysis filters

        private NorrorelMenuItemCollection _nutrientButtons;

        /// <summary>
        /// Rebuilt by BuildNutrientButtons, which also replaces NutrientFilterDropdownContext and
        /// _nutrientFilterButton as a side effect.
        /// </summary>
        public NorrorelMenuItemCollection NutrientButtons
        {
            get => _nutrientButtons;
            set
            {
                if (Equals(_nutrientButtons, value))
                {
                    return;
                }

                _nutrientButtons = value;
                OnPropertyChanged(nameof(NutrientButtons));
            }
        }

        private string _filterViewName;

        /// <summary>
        /// Name of the chosen nutrient view type. ApplyNutrientFilters switches on it, and
        /// CreateNutrientFilterContext resolves it with GetByName, so it must be set before the
        /// buttons are built.
        /// </summary>
        public string FilterViewName
        {
            get => _filterViewName;

            set
            {
                if (string.Equals(_filterViewName, value))
                {
                    return;
                }

                _filterViewName = value;
                OnPropertyChanged(nameof(FilterViewName));
            }
        }

        private string _filterTypesName;

        public string FilterTypesName
        {
            get => _filterTypesName;

            set
            {
                if (string.Equals(_filterTypesName, value))
                {
                    return;
                }

                _filterTypesName = value;
                OnPropertyChanged(nameof(FilterTypesName));
            }
        }

        private NorrorelEnum _filterNutrientValueTypeToken;
        /// <summary>
        /// Key into SelectedFilterValues for the value-type group; assigned in
        /// CreateNutrientFilterContext and read by OnNutrientTypeFilterFieldsEdited.
        /// </summary>
        public NorrorelEnum FilterNutrientValueTypeToken
        {
            get => _filterNutrientValueTypeToken;
            private set
            {
                if (Equals(_filterNutrientValueTypeToken, value))
                {
                    return;
                }

                _filterNutrientValueTypeToken = value;
                OnPropertyChanged(nameof(FilterNutrientValueTypeToken));
            }
        }

        private NorrorelEnum _filterViewNameToken;
        /// <summary>
        /// Key into SelectedFilterValues for the view group; assigned in
        /// CreateNutrientFilterContext and read by OnNutrientViewFilterEdited.
        /// </summary>
        public NorrorelEnum FilterViewNameToken
        {
            get => _filterViewNameToken;
            private set
            {
                if (Equals(_filterViewNameToken, value))
                {
                    return;
                }
                _filterViewNameToken = value;
                OnPropertyChanged(nameof(FilterViewNameToken));
            }
        }

        private NorrorelFilterDropdownContext _nutrientFilterDropdownContext;

        public NorrorelFilterDropdownContext NutrientFilterDropdownContext
        {
            get => _nutrientFilterDropdownContext;
            private set
            {
                if (Equals(_nutrientFilterDropdownContext, value))
                {
                    return;
                }

                _nutrientFilterDropdownContext = value;
                OnPropertyChanged(nameof(NutrientFilterDropdownContext));
            }
        }

        /// <summary>
        /// Every selectable value type offered in the filter dropdown; they also become its default
        /// values.
        /// </summary>
        private List<BestmixFormulaNutrientValueType> _allNutrientValueTypes = FormulaNutrientConstraintHelper.GetNonAbsolute(false);

        public List<BestmixFormulaNutrientValueType> AllNutrientValueTypes
        {
            get => _allNutrientValueTypes;
            private set
            {
                if (Equals(_allNutrientValueTypes, value))
                {
                    return;
                }

                _allNutrientValueTypes = value;
                OnPropertyChanged(nameof(AllNutrientValueTypes));
            }
        }

        /// <summary>
        /// Starts with the same full list, so every value type is selected at first. User edits
        /// replace it, and an empty list leaves only the dry matter row visible.
        /// </summary>
        private List<BestmixFormulaNutrientValueType> _filterNutrientValueTypes = FormulaNutrientConstraintHelper.GetNonAbsolute(false);

        public List<BestmixFormulaNutrientValueType> FilterNutrientValueTypes
        {
            get => _filterNutrientValueTypes;
            private set
            {
                if (Equals(_filterNutrientValueTypes, value))
                {
                    return;
                }

                _filterNutrientValueTypes = value;
                OnPropertyChanged(nameof(FilterNutrientValueTypes));
            }
        }

        // nutrient detail

        public MultiblendNutrientDetailControlViewModel NutrientDetailViewModel { get; }

        private RecipeMultiblendNutrientDetailRowCollection _detailRows;

        /// <summary>
        /// Last detail rows built for the selected row, handed to
        /// NutrientDetailViewModel.UpdateDetail.
        /// </summary>
        public RecipeMultiblendNutrientDetailRowCollection DetailRows
        {
            get => _detailRows;
            private set
            {
                if (Equals(_detailRows, value))
                {
                    return;
                }
                _detailRows = value;
                OnPropertyChanged(nameof(DetailRows));
            }
        }

        /// <summary>
        /// The order matters: layout settings and FilterViewName are set before
        /// BuildNutrientButtons, which reads FilterViewName. The buttons exist before rows are
        /// loaded, and rows exist before ApplyNutrientSelectionTable checks Nutrients.Any(). The
        /// event subscription made here is removed in OnCleanup.
        /// </summary>
        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            NutrientsLayoutControlUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(_viewModelHelper.GetOrCreateUserTemplateKey(NutrientsLayoutControlUserSettingKey));
            NutrientsExtraInfoLayoutControlUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(_viewModelHelper.GetOrCreateUserTemplateKey(NutrientsExtraInfoLayoutControlUserSettingKey));

            var viewFilterName = UserSettingsService.Data.GetValueForKey(_nutrientViewFilterSettingKey.Name);
            FilterViewName = viewFilterName ?? BestmixRecipeViewAnalysis.All.Name;

            NutrientButtons = BuildNutrientButtons();
            NutrientsController.MainFormulaEdited += OnMainFormulaEdited;

            await InitializeNutrients();
            await ApplyNutrientSelectionTable();
        }

        /// <summary>
        /// Before initialization nothing is rebuilt, because OnInitialized will call
        /// InitializeNutrients itself.
        /// </summary>
        protected override async Task OnAfterEntityRefresh()
        {
            await base.OnAfterEntityRefresh();
            if (IsInitialized)
            {
                await InitializeNutrients();
            }
        }

        /// <summary>
        /// Steps in order: reload rows if a solution exists but the entity's missing nutrients are
        /// not filled yet; apply any pending selection table; reapply the view and type filters;
        /// then run any pending detail refresh. The refresh flag is cleared only after the refresh
        /// completes.
        /// </summary>
        public override async Task OnActivated()
        {
            await base.OnActivated();

            if (SolutionAvailable && !Entity.FilledMissingNutrients)
            {
                await RefreshNutrients();
            }

            if (IsInitialized)
            {
                if (_applyNutrientSelectionTableOnActivate)
                {
                    await ApplyNutrientSelectionTable();
                    _applyNutrientSelectionTableOnActivate = false;
                }

                ApplyNutrientFilters();
            }

            if (SolutionAvailable && _refreshDetailsOnActivated)
            {
                await RefreshNutrientDetails();
                _refreshDetailsOnActivated = false;
            }
        }

        /// <summary>
        /// Picks up a detail refresh requested before initialization. RefreshNutrientDetails still
        /// returns early if the part is not yet initialized, yet the flag is cleared either way.
        /// </summary>
        public override async Task OnViewLoaded()
        {
            await base.OnViewLoaded();

            if (_refreshDetailsOnViewLoaded)
            {
                await RefreshNutrientDetails();
                _refreshDetailsOnViewLoaded = false;
            }
        }

        /// <summary>
        /// Rebuilds from scratch: the table list and mandatory flag, a fresh grid context, the
        /// selection-table form context, and then the rows with their sequence and selection.
        /// </summary>
        private async Task InitializeNutrients()
        {
            PossibleNutrientSelectionTables = NutrientsController.GetPossibleNutrientSelectionTables();
            MandatoryNST = NutrientsController.GetTemplateMandatoryNST();
            NutrientsContext = CreateNutrientsContext();
            await CreateFormContexts();

            await RefreshNutrients();
        }

        protected override async Task OnCleanup()
        {
            await base.OnCleanup();
            NutrientsController.MainFormulaEdited -= OnMainFormulaEdited;
        }

        /// <summary>
        /// Has the EventHandler signature, so it is async void. Each edit of the main formula
        /// recalculates analysis values and reloads the detail for the current row.
        /// </summary>
        private async void OnMainFormulaEdited(object sender, System.EventArgs e)
        {
            await RefreshNutrientDetails();
        }

        /// <summary>
        /// Rows are loaded for the current table id, or null when no table is set, and then
        /// sequenced. ApplyNutrientSelectionSequence clears _disableRefreshDetail itself and
        /// already runs EnsureSelectedItem. The final EnsureSelectedItem call here happens only
        /// when a solution exists.
        /// </summary>
        private async Task RefreshNutrients()
        {
            using (new BusyIndicator(this, NutrientsContext))
            {
                _disableRefreshDetail = true;

                var nutrients = await NutrientsController.BuildNutrientOverviewRows(NutrientSelectionTable?.Id);
                Nutrients = nutrients;

                await ApplyNutrientSelectionSequence();

                _disableRefreshDetail = false;

                if (SolutionAvailable)
                {
                    await EnsureSelectedItem();
                }
            }
        }

        private async Task RefreshNutrientDetails()
        {
            // Skips before initialization and while the entity has not filled its missing
            // nutrients; RefreshOnNextActivate covers the not-yet-initialized case.
            if (!IsInitialized || !Entity.FilledMissingNutrients)
            {
                return;
            }

            // Waits 50 ms before the busy scope opens and the calculation starts.
            await Task.Delay(50);

            using (new BusyIndicator(this, NutrientsContext, NutrientDetailViewModel))
            {
                // Analysis values are recalculated first, then the current grid row is pushed
                // through SelectedNutrientChanged. That method still returns early when no
                // solution exists or detail refresh is disabled.
                await NutrientsController.CalculateAnalysisValues();
                await SelectedNutrientChanged(NutrientsContext.SelectedItem);
            }
        }

        /// <summary>
        /// The form context gets the template's possible tables and
        /// NotifyChangedNutrientSelectionTable as its change callback.
        /// </summary>
        private async Task CreateFormContexts()
        {
            var possibleNutrientSelectionTables = NutrientSelectionTableHelper.GetPossibleNutrientSelectionTables(_viewModelHelper.ProjectTemplate);

            NutrientSelectionTableFormContext =
                await NutrientSelectionTableHelper.CreateNutrientSelectionTableFormContext<RecipeMultiblendNutrientsViewModel>(this,
                    possibleNutrientSelectionTables, NotifyChangedNutrientSelectionTable, false, false);
        }

        /// <summary>
        /// Ids are compared null-safely, so choosing the same table, or null when none is set, does
        /// nothing. Otherwise the old and new tables go to the controller. This callback does not
        /// assign NutrientSelectionTable itself.
        /// </summary>
        private async Task NotifyChangedNutrientSelectionTable(ListNutrientSelectionTable newValue)
        {
            var currentNutrientSelectionTable = NutrientSelectionTable;
            if (currentNutrientSelectionTable?.Id != newValue?.Id)
            {
                await NutrientsController.OnNutrientSelectionTableSelected(currentNutrientSelectionTable, newValue);
            }
        }

        /// <summary>
        /// User sorting is cleared so the sequencer order is what shows. With no rows there is
        /// nothing to sequence, so the sequence and selection are left as they are.
        /// </summary>
        private async Task ApplyNutrientSelectionTable()
        {
            NutrientsContext.ClearUserSorting?.Invoke();
            if (Nutrients.Any())
            {
                await ApplyNutrientSelectionSequence();
            }
        }

        /// <summary>
        /// Without a table, all sequenced nutrient ids are used. With a table, the full table is
        /// fetched by id and its values give the sequence for the entity's animal type, taking
        /// NutrientSequenceFromConstraints into account. The previous selection is kept only if its
        /// sequence id is still in the new sequence.
        /// </summary>
        private async Task ApplyNutrientSelectionSequence()
        {
            _disableRefreshDetail = true;

            if (NutrientSelectionTable == null)
            {
                NutrientSequence = await NutrientSelectionTableHelper.GetAllSequencedNutrientSequenceIds(false);
            }
            else
            {
                // NutrientSelectionTable is only a list object, so the full entity is loaded to
                // reach its NutrientSelectionValues.
                var nutrientSelectionTable = await ApiClient.Get<NutrientSelectionTable>(NutrientSelectionTable.Id);
                NutrientSequence = nutrientSelectionTable.NutrientSelectionValues.GetNutrientSequenceForAnimalTypeWithType(Entity.AnimalTypeId, Entity.NutrientSequenceFromConstraints);
            }

            NutrientContextSequencer = new NorrorelSequencer<RecipeMultiblendNutrientOverviewRow, int>(x => x.SequenceId, NutrientSequence);

            if (SelectedNutrientSequenceId == 0)
            {
                // With nothing selected yet, the first sequence id becomes the selection, or 0
                // when the sequence is empty.
                SelectedNutrientSequenceId = NutrientSequence.FirstOrDefault();
            }
            else if (!NutrientSequence.Contains(SelectedNutrientSequenceId))
            {
                // The old selection dropped out of the sequence. Example: with sequence [12, 7,
                // 30] and a stored selection of 5, the selection becomes 12 and the stored
                // nutrient id and constraint type are reset.
                SelectedNutrientSequenceId = NutrientSequence.FirstOrDefault();
                SelectedNutrientId = 0;
                SelectedNutrientConstraintType = null;
            }

            _disableRefreshDetail = false;
            await EnsureSelectedItem();
        }

        /// <summary>
        /// First it tries to restore the stored sequence id. If no row matches, it falls back to
        /// the first sequence id that has a row. If the sequence is empty, it clears the detail
        /// instead. The detail is then loaded explicitly for whatever row ends up selected.
        /// </summary>
        private async Task EnsureSelectedItem()
        {
            if (SelectedNutrientSequenceId != 0) // has been selected before
            {
                // If no row carries the stored sequence id, this leaves SelectedItem null, which
                // sends the method into the fallback below.
                NutrientsContext.SelectedItem = Nutrients.FirstOrDefault(x => x.SequenceId == SelectedNutrientSequenceId);
            }

            // Select first available nutrient if none is selected.
            if (NutrientsContext.SelectedItem == null)
            {
                if (NutrientSequence.Count != 0)
                {
                    // Picks in sequence order, not row order. Example: with sequence [12, 7, 30]
                    // and rows only for 7 and 30, 7 is chosen. If no sequence id has a row,
                    // FirstOrDefault yields 0.
                    SelectedNutrientSequenceId = NutrientSequence.FirstOrDefault(sequenceId => Nutrients.Any(x => x.SequenceId == sequenceId));
                    NutrientsContext.SelectedItem = Nutrients.FirstOrDefault(x => x.SequenceId == SelectedNutrientSequenceId);
                }
                else
                {
                    NutrientDetailViewModel.Clear();
                }
            }

            // Refresh detail for newly selected item
            if (NutrientsContext.SelectedItem != null)
            {
                await SelectedNutrientChanged(NutrientsContext.SelectedItem);
            }
        }

        /// <summary>
        /// Turning the solution off only updates the flag. Turning it on recalculates and reloads
        /// now if the part is active, or else schedules a refresh.
        /// </summary>
        public async Task SolutionAvailabilityChanged(bool available)
        {
            SolutionAvailable = available;

            if (available)
            {
                await RefreshInstantlyOrDelayed();
            }
        }

        /// <summary>
        /// Affects only the detail grid. A filter with no fields, used for -1, removes any site
        /// restriction there; otherwise it keeps detail rows whose SiteId equals siteId.
        /// </summary>
        public void OnAfterSiteFilterSelected(int siteId)
        {
            SiteIdForFilter = siteId;

            var filterField = new NorrorelFilter<RecipeMultiblendNutrientDetailRow>();
            if (siteId != -1)
            {
                filterField.AddFilterField(NorrorelBooleanOperator.And, x => x.SiteId, NorrorelFilterOperator.EqualTo, siteId);
            }
            NutrientDetailViewModel.OnAfterSiteFilterChanged(filterField);
        }

        /// <summary>
        /// The dimension is stored, analysis values are recalculated and the detail reloaded, and
        /// only then is the detail view model told about the new dimension.
        /// </summary>
        public async Task OnAfterDimensionFilterSelected(int dimensionId)
        {
            DimensionIdForFilter = dimensionId;
            await RefreshNutrientDetails();
            await NutrientDetailViewModel.OnAfterDimensionFilterSelected(dimensionId);
        }

        /// <summary>
        /// Assigns the table first, because ApplyNutrientSelectionSequence reads
        /// NutrientSelectionTable. The sequence is applied now when active, otherwise on the next
        /// activation.
        /// </summary>
        public async Task OnAfterNutrientSelectionTableSelected(ListNutrientSelectionTable nutrientSelectionTable)
        {
            NutrientSelectionTable = nutrientSelectionTable;

            if (IsActive)
            {
                await ApplyNutrientSelectionTable();
            }
            else
            {
                RefreshNutrientSelectionTableOnNextActivate();
            }
        }

        /// <summary>
        /// Only a change to the nutrient and constraint type currently shown in the detail
        /// schedules a refresh. The active state is not checked here, so when active the refresh
        /// waits for the next activation.
        /// </summary>
        public void OnNutrientConstraintValueChanged(int nutrientId, string constraintTypeName)
        {
            if (IsInitialized &&
                SelectedNutrientId == nutrientId &&
                SelectedNutrientConstraintType.Name == constraintTypeName)
            {
                RefreshOnNextActivate();
            }
        }

        /// <summary>
        /// Unlike the constraint-value case, this only schedules a refresh while the part is
        /// inactive.
        /// </summary>
        public void OnNutrientSwingActiveValueChanged(int nutrientId)
        {
            if (IsInitialized &&
                IsActive == false &&
                SelectedNutrientId == nutrientId)
            {
                RefreshOnNextActivate();
            }
        }

        public async Task OnAfterSolutionChanged()
        {
            await RefreshInstantlyOrDelayed();
        }

        /// <summary>
        /// Both conditions are needed to work now. In every other case a deferred refresh is
        /// recorded, and which flag is set depends on whether initialization has happened.
        /// </summary>
        private async Task RefreshInstantlyOrDelayed()
        {
            if (IsInitialized && IsActive)
            {
                await NutrientsController.CalculateAnalysisValues();
                await RefreshNutrients();
            }
            else
            {
                RefreshOnNextActivate();
            }
        }

        /// <summary>
        /// Before initialization, OnActivated cannot refresh yet, so the request is parked for
        /// OnViewLoaded instead.
        /// </summary>
        public void RefreshOnNextActivate()
        {
            if (IsInitialized)
            {
                _refreshDetailsOnActivated = true;
            }
            else
            {
                _refreshDetailsOnViewLoaded = true;
            }
        }

        public void RefreshNutrientSelectionTableOnNextActivate()
        {
            _applyNutrientSelectionTableOnActivate = true;
        }

        /// <summary>
        /// The buttons are rebuilt because the offered view types depend on the swing setting. If
        /// swing constraints no longer apply while LimitedBySwing is chosen, the view is switched
        /// to All in the dropdown and through the normal edit handler, which also stores the new
        /// name. The detail view model is then informed and a refresh is scheduled.
        /// </summary>
        public void OnAfterApplySwingConstraintsSettingChanged(string applySwingConstraintsSettingName)
        {
            NutrientButtons = BuildNutrientButtons();

            if (BestmixApplySwingConstraintsSetting.ApplySwingConstraints(applySwingConstraintsSettingName) == false)
            {
                if (FilterViewName == BestmixNutrientViewType.LimitedBySwing.Name)
                {
                    NutrientFilterDropdownContext.SetDropdownFieldEditValue(BestmixNutrientViewType.All, true);
                    OnNutrientViewFilterEdited(new FilterArgs(BestmixNutrientViewType.All.Name, null));
                }
            }

            NutrientDetailViewModel.OnAfterApplySwingConstraintsSettingChanged(applySwingConstraintsSettingName);
            RefreshOnNextActivate();
        }

        /// <summary>
        /// Builds a single-select grid whose items and sequencer are read through delegates, so
        /// later changes to Nutrients and NutrientContextSequencer reach the grid without a new
        /// context. Selection changes are routed to SelectedNutrientChanged.
        /// </summary>
        private NorrorelGridContext<RecipeMultiblendNutrientOverviewRow> CreateNutrientsContext()
        {
            var ctx = new NorrorelGridContext<RecipeMultiblendNutrientOverviewRow>();

            ctx.AddFieldText(NorrorelTranslateToken.Field_Code, x => x.Code, false);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription)
                .WithIsVisible(false);
            ctx.AddFieldLabel(BestmixToken.Field_Unit, x => x.Unit);
            ctx.AddFieldLabel(BestmixToken.Field_ConstraintType, x => x.NutrientValueType.DisplayValue);
            ctx.AddFieldLabel(BestmixToken.Field_AnalysisMethod, x => x.AnalysisMethod);

            ctx.IsMultiSelect = false;

            ctx.DynamicItems = () => Nutrients;
            ctx.SelectedItemChanged = SelectedNutrientChanged;
            ctx.DynamicSequencer = () => NutrientContextSequencer;

            // The grid layout is stored per template through the helper, like the other user
            // settings here.
            ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_viewModelHelper.GetOrCreateUserTemplateKey(_analysisGridSettingKey));

            ctx.ShowAutoFilterRow = true;

            ctx.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(DetermineCurrentEmptyStateCallback));

            return ctx;
        }

        /// <summary>
        /// Checked in this order: a held state is left alone; missing read permission on nutrients
        /// shows Blocked; active grid filters or a chosen selection table show NoResults; otherwise
        /// the state is Empty. The permission is read before the hold check, even when the result
        /// is not used.
        /// </summary>
        private void DetermineCurrentEmptyStateCallback(INorrorelGridContext ctx, bool gridFiltersActive)
        {
            var nutrientReadPermission = Permissions.HasPermissionForGivenDomainType(BestmixDomainType.Nutrient, EntityPermission.Read);

            if (ctx.EmptyStatesManager.HoldCurrentState)
            {
                return;
            }

            if (!nutrientReadPermission)
            {
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Blocked);
                return;
            }

            // display that no nutrients were found based on the users settings/filters
            if (gridFiltersActive || NutrientSelectionTable != null)
            {
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.NoResults);
                return;
            }

            // display that no nutrients are available
            ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);
        }

        /// <summary>
        /// Returns early without a solution or while a rebuild is in progress. Otherwise the detail
        /// is cleared before anything else, so a null row leaves it empty and the stored selection
        /// unchanged. For a real row, the ids are stored, detail rows are built for that nutrient
        /// and value type, and the detail is updated.
        /// </summary>
        private async Task SelectedNutrientChanged(RecipeMultiblendNutrientOverviewRow row)
        {
            if (SolutionAvailable == false || _disableRefreshDetail)
            {
                return;
            }

            using (new BusyIndicator(this, NutrientsContext, NutrientDetailViewModel))
            {
                NutrientDetailViewModel.Clear();

                if (row != null)
                {
                    SelectedNutrientId = row.NutrientId;
                    SelectedNutrientConstraintType = row.NutrientValueType;
                    SelectedNutrientSequenceId = row.SequenceId;

                    var detailRows = await NutrientsController.BuildNutrientDetailRows(row.NutrientId, row.NutrientValueType, NutrientSelectionTable?.Id);
                    DetailRows = detailRows;

                    if (SolutionAvailable)
                    {
                        // The nutrient is looked up by id and value type name. If none is found,
                        // the detail title falls back to NullToken.
                        var nutrient = Entity.Nutrients.Find(row.NutrientId, row.NutrientValueTypeName);
                        await NutrientDetailViewModel.UpdateDetail(nutrient?.DisplayToken ?? NorrorelTranslateToken.NullToken, DetailRows);
                    }
                }
            }
        }

        /// <summary>
        /// Holds exactly one button, the filter dropdown. FilterEdited is called once so the button
        /// reflects the initial selection.
        /// </summary>
        private NorrorelMenuItemCollection BuildNutrientButtons()
        {
            var buttons = new NorrorelMenuItemCollection();

            NutrientFilterDropdownContext = CreateNutrientFilterContext();
            _nutrientFilterButton = new NorrorelMenuFilterButton(NutrientFilterDropdownContext);
            _nutrientFilterButton.Filtercontext.FilterEdited();
            buttons.Add(_nutrientFilterButton);

            return buttons;
        }

        /// <summary>
        /// Has two groups. The view group holds one name from FilterViewName, and the value-type
        /// group holds the names in FilterNutrientValueTypes. The tokens used as keys in
        /// SelectedFilterValues are saved in properties so the edit handlers can find their group
        /// again.
        /// </summary>
        private NorrorelFilterDropdownContext CreateNutrientFilterContext()
        {
            NorrorelFilterDropdownContext filterDropdownContext = new NorrorelFilterDropdownContext();

            var nutrientViewTypes = GetNutrientViewOptions();
            filterDropdownContext.AddEnumFilterCheckFieldsOr(nutrientViewTypes, BestmixNutrientViewType.GetByName(FilterViewName),
                BestmixToken.UiLabel_EntityView.WithParams(BestmixDomainType.Nutrient), OnNutrientViewFilterEdited);

            filterDropdownContext.AddEnumFilterCheckFieldsAnd(AllNutrientValueTypes, new HashSet<BestmixFormulaNutrientValueType>(FilterNutrientValueTypes),
                BestmixToken.UiLabel_AnalysisFilter, OnNutrientTypeFilterFieldsEdited);

            // The defaults, All plus every value type, match the initial field values of this
            // class.
            filterDropdownContext.DefaultFilterValues.Add(BestmixNutrientViewType.All);
            filterDropdownContext.DefaultFilterValues.AddRange(AllNutrientValueTypes);

            FilterViewNameToken = BestmixToken.UiLabel_EntityView.WithParams(BestmixDomainType.Nutrient);
            FilterNutrientValueTypeToken = BestmixToken.UiLabel_AnalysisFilter;

            filterDropdownContext.SelectedFilterValues.Add(FilterViewNameToken, new HashSet<string>());
            filterDropdownContext.SelectedFilterValues.Add(FilterNutrientValueTypeToken, new HashSet<string>());

            filterDropdownContext.SelectedFilterValues[FilterViewNameToken].Add(FilterViewName);
            filterDropdownContext.SelectedFilterValues[FilterNutrientValueTypeToken].AddRange(FilterNutrientValueTypes.Select(x => x.Name));

            return filterDropdownContext;
        }

        /// <summary>
        /// Every view type, including the swing-based ones, is offered only when swing constraints
        /// apply to the entity and the working data set's swing type is Recipe or AnimalType.
        /// Otherwise only All, WithConstraints and WithValues are offered.
        /// </summary>
        private List<BestmixNutrientViewType> GetNutrientViewOptions()
        {
            if (BestmixApplySwingConstraintsSetting.ApplySwingConstraints(Entity.ApplySwingConstraintsSettingName))
            {
                var workingDataSet = new WorkingDataSet(ClientContext);

                switch (workingDataSet.SwingTypeName)
                {
                    case "Recipe":
                    case "AnimalType":
                        return BestmixNutrientViewType.GetAll();
                }
            }

            return [BestmixNutrientViewType.All, BestmixNutrientViewType.WithConstraints, BestmixNutrientViewType.WithValues];
        }

        /// <summary>
        /// The choice is stored, saved to user settings and mirrored into the dropdown's selected
        /// values. FilterEdited is called by hand because the dropdown does not do it, and then the
        /// grid filter is rebuilt.
        /// </summary>
        private Task OnNutrientViewFilterEdited(FilterArgs arg)
        {
            FilterViewName = arg.FilterFieldName;
            UserSettingsService.Data.SetValueForKey(_nutrientViewFilterSettingKey.Name, FilterViewName);

            var viewsToken = NutrientFilterDropdownContext.SelectedFilterValues[FilterViewNameToken];
            viewsToken.Clear();
            viewsToken.Add(FilterViewName);

            // filter is not triggered automatically
            _nutrientFilterButton.Filtercontext.FilterEdited();
            ApplyNutrientFilters();
            return Task.CompletedTask;
        }

        private Task OnNutrientTypeFilterFieldsEdited(IList<FilterArgs> arg)
        {
            // An empty edit list produces an empty list, not null. Empty means no value type
            // passes, so only the dry matter row stays visible.
            FilterNutrientValueTypes = arg.Count > 0 ? arg.Select(f => BestmixFormulaNutrientValueType.GetByName(f.FilterFieldName)).ToList() : new List<BestmixFormulaNutrientValueType>();
            UserSettingsService.Data.SetValueForKey(_nutrientTypeFilterSettingKey.Name, FilterNutrientValueTypes == null ? "" : FilterNutrientValueTypes.Select(x => x.Name).ToJson());

            var typesToken = NutrientFilterDropdownContext.SelectedFilterValues[FilterNutrientValueTypeToken];
            typesToken.Clear();
            typesToken.AddRange(FilterNutrientValueTypes.Select(x => x.Name));

            _nutrientFilterButton.Filtercontext.FilterEdited();
            ApplyNutrientFilters();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Builds (view terms OR dry matter) AND (selected types OR dry matter) and replaces the
        /// grid's fixed filter. Example: with WithValues and two selected types, a row passes when
        /// it has a value or a constraint for any formula and has one of those two types; the dry
        /// matter row always passes.
        /// </summary>
        private void ApplyNutrientFilters()
        {
            NorrorelFilter<RecipeMultiblendNutrientOverviewRow> viewFilters = new NorrorelFilter<RecipeMultiblendNutrientOverviewRow>();
            // The cases compare against member names through nameof, so a view type only matches
            // here when its Name equals its member name. All matches no case.
            switch (FilterViewName)
            {
                case nameof(BestmixNutrientViewType.WithValues):
                    viewFilters.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasValueForAnyFormula, NorrorelFilterOperator.EqualTo, true);
                    viewFilters.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasConstraintForAnyFormula, NorrorelFilterOperator.EqualTo, true);
                    break;
                case nameof(BestmixNutrientViewType.WithConstraints):
                    viewFilters.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasConstraintForAnyFormula, NorrorelFilterOperator.EqualTo, true);
                    break;
                case nameof(BestmixNutrientViewType.LimitedBySwing):
                    viewFilters.AddFilterField(NorrorelBooleanOperator.Or, x => x.IsLimitedBySwingForAnyFormula, NorrorelFilterOperator.EqualTo, true);
                    break;
            }

            // Dry matter is only added when a view term exists. With All the view group stays
            // empty and places no restriction.
            if (viewFilters.FilterFields.Any())
            {
                viewFilters.AddFilterField(NorrorelBooleanOperator.Or, x => x.NutrientId, NorrorelFilterOperator.EqualTo, _dryMatterId);
            }

            NorrorelFilter<RecipeMultiblendNutrientOverviewRow> typeFilters = new NorrorelFilter<RecipeMultiblendNutrientOverviewRow>();
            if (!FilterNutrientValueTypes.IsNullOrEmpty())
            {
                foreach (BestmixFormulaNutrientValueType filterNutrientValueType in FilterNutrientValueTypes)
                {
                    typeFilters.AddFilterField(NorrorelBooleanOperator.Or, x => x.NutrientValueTypeName, NorrorelFilterOperator.EqualTo, filterNutrientValueType.Name);
                }
            }
            typeFilters.AddFilterField(NorrorelBooleanOperator.Or, x => x.NutrientId, NorrorelFilterOperator.EqualTo, _dryMatterId);

            NorrorelFilter<RecipeMultiblendNutrientOverviewRow> filter = new NorrorelFilter<RecipeMultiblendNutrientOverviewRow>(NorrorelBooleanOperator.And, viewFilters, typeFilters);

            NutrientsContext.FixedFilter = filter;
        }

        /// <summary>
        /// These public members only forward to the detail view model, which holds the sensitivity
        /// and previous-solution data.
        /// </summary>
        public void ClearSensitivity()
        {
            NutrientDetailViewModel.ClearAllSensitivity();
        }

        private void ClearSensitivityForFormula(NorrorelTypedId formulaTypedId)
        {
            NutrientDetailViewModel.ClearMaterialSensitivity(formulaTypedId);
        }

        public void ClearPreviousSolution()
        {
            NutrientDetailViewModel.ClearPreviousSolution();
        }

        /// <summary>
        /// A parametrics argument is only requested while the detail view is active. The checks run
        /// in this order: no valid argument, a fixed sub-recipe argument, and an argument not in
        /// use each show their own message. Only a usable argument opens the wizard.
        /// </summary>
        public async Task ShowOptimizationParametricsWizard(RecipeMultiblendViewModelHelper viewModelHelper)
        {
            RecipeMultiblendShowLocalNutrientConstraintsOptimizationParametricsWizardArg wizardArg = null;

            if (NutrientDetailViewModel.IsActive)
            {
                NutrientsController.TryGetValidParametericsArg(out wizardArg);
            }

            if (wizardArg == null)
            {
                this.DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_Multiblend_OptimizationParametricsNotPossibleForThisField, BestmixToken.MsgBox_OptimizationParametrics);
            }
            else if (wizardArg.IsFixed)
            {
                this.DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_OptimizationParametricsNotPossibleSubRecipes, BestmixToken.MsgBox_OptimizationParametrics);
            }
            else if (!wizardArg.Use)
            {
                this.DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_OptimizationParametricsNotPossibleBecauseItIsNotInUse.WithParams(BestmixToken.UiLabel_Nutrient.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()), BestmixToken.MsgBox_OptimizationParametrics);
            }
            else
            {
                await ShowOptimizationParametricsWizard(viewModelHelper, wizardArg);
            }
        }

        /// <summary>
        /// The shared validation function must report the project as optimal before the wizard
        /// opens. The argument is then cast to the local-nutrient-constraints subtype, so callers
        /// must pass that subtype. Both wizard pages share one data holder built from the argument,
        /// the validation result and the solver options.
        /// </summary>
        public async Task ShowOptimizationParametricsWizard(RecipeMultiblendViewModelHelper viewModelHelper, RecipeMultiblendShowOptimizationParametricsWizardArg wizardArg)
        {
            var validationResult = await viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendOptimizationParametricsWizardValidation,
                new RecipeMultiblendOptimizationParametricsWizardValidationArg(wizardArg.CurrentValue, wizardArg.ParametricsTarget));

            var typedValidationResult = validationResult.Result.Json.FromJson<RecipeMultiblendOptimizationParametricsWizardValidationResult>();

            if (!typedValidationResult.ProjectOptimizationStatusIsOptimal)
            {
                this.DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_Multiblend_OptimizationParametricsOnlyPossibleWhenOptimal, BestmixToken.MsgBox_OptimizationParametrics);
            }
            else
            {
                // A site id of -1 means no site, so the optimization page gets null.
                var site = SiteIdForFilter == -1 ? null : ApiClient.ListObjectCache.Get<ListSite>(SiteIdForFilter);

                var applicationSettings = new ApplicationSettings(ClientContext);
                var linearSolverSettingsJson = SolverHelper.GetSolverOptions(_viewModelHelper.Entity, _viewModelHelper.ProjectTemplate, applicationSettings);
                var optimizeArg = MultiblendSolverHelper.GetRecipeMultiblendOptimizeArg(applicationSettings.SingleblendLinearSolverName, Entity.IsBatchProject, OptimizationType.Standard, linearSolverSettingsJson);
                var parametricOptimizationArg = (RecipeMultiblendShowLocalNutrientConstraintsOptimizationParametricsWizardArg) wizardArg;
                var parametricsDataHolder = new SharedLocalBlendOptimizationParametricsNutrientsConstraints(
                    viewModelHelper,
                    parametricOptimizationArg,
                    typedValidationResult,
                    optimizeArg,
                    true);

                var wizardPages = new List<IWizardPageViewModel>
                {
                    new InputViewModel(parametricsDataHolder),
                    new ParametricsOptimizationViewModel(parametricsDataHolder, site)
                };

                var entityTypedId = Entity.GetTemplateTypedId();
                // The window size is stored per parametrics type, domain type name and entity id,
                // defaulting to 1400 by 800.
                var wizardSettings = new WizardSettings(BestmixToken.UILabel_ParametricsOn.WithParams(CreateDynamicTokenPart(wizardArg)), BestmixImage.OptimizationParametrics,
                    UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.GetOrCreateKeyForParametricsWizard(BestmixParametricsType.Optimization.Name,
                        entityTypedId.DomainTypeName,
                        entityTypedId.Id), 1400d, 800d), UserSettingKey.WizardProgressBarIsCollapsed);

                var wizardContext = new WizardContext(wizardPages, wizardSettings);

                await DialogProvider.ShowWizard(wizardContext, this);
            }
        }

        /// <summary>
        /// Produces the argument's string form followed by its translated column header in
        /// parentheses, for example "X (Y)".
        /// </summary>
        private static string CreateDynamicTokenPart(RecipeMultiblendShowOptimizationParametricsWizardArg parametricsArg)
        {
            return $"{parametricsArg} ({parametricsArg.ColumnHeaderToken.TokenTranslatedValue})";
        }
    }
}
