/*
 * Runs the formula overview part of a multiblend recipe edit screen. It holds the overview rows,
 * their grid context, the filter state and the toolbar buttons, and it hosts the extra-information
 * view model and the selected-formula control as children that are active together. Initialization
 * reads display settings, builds the rows, context and buttons, selects the first row, applies the
 * filters and subscribes to the detail controller's include-edit event, which cleanup removes. The
 * parent's notifications either rebuild or refresh the rows right away, or set flags that the next
 * OnActivated acts on and then clears.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;
using Caliburn.Micro;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend
{
    public sealed partial class RecipeMultiblendFormulasViewModel : EditViewModelPartBase<RecipeMultiblend>
    {
        private const Double _tol = 1e-6;
        private readonly RecipeMultiblendViewModelHelper _viewModelHelper;
        private readonly RecipeMultiblendLockViewModelHelper _parentLockViewModelHelper;
        /// <summary>
        /// Read once in the constructor. A null template value counts as false, and the value is
        /// passed on to the selected-formula control.
        /// </summary>
        private readonly Boolean _showCompareWithProductionColumns;
        private Int32 _priceValuesDecimals;
        private Int32 _forecastValueDecimals;
        /// <summary>
        /// Set only by RefreshOverviewOnNextActivate, and only while the screen is initialized but
        /// inactive. OnActivated clears it after updating the rows.
        /// </summary>
        private Boolean _refreshFormulaOverview;
        /// <summary>
        /// Set when solution availability changes before initialization, so the first activation
        /// refreshes the detail for the selected row.
        /// </summary>
        private Boolean _refreshFormulaDetail;
        /// <summary>
        /// Acted on only inside the overview-refresh branch of OnActivated. On its own it stays
        /// pending until _refreshFormulaOverview is also set.
        /// </summary>
        private Boolean _refreshFlyoutRecipeRows;
        private Boolean _swingEnabled;
        /// <summary>
        /// Rebuilt from the current entity each time OnAfterEntityOpen runs.
        /// </summary>
        private RecipeMultiblendDimensionHelper _dimensionHelper;
        private Boolean _revertingTypeChange;
        private Boolean _settingCompositionState;
        private Boolean _revertingCompositionStateChange;

        public RecipeMultiblendFormulasViewModel(
            RecipeMultiblendViewModelHelper viewModelHelper,
            RecipeMultiblendLockViewModelHelper lockViewModelHelper,
            RecipeMultiblendExtraInformationViewModel extraInformationViewModel,
            Boolean showSnapshotToggle,
            Boolean showRootMinMaxColumns,
            Boolean rootMinMaxEditable)
        {
            this._viewModelHelper = viewModelHelper;
            this._parentLockViewModelHelper = lockViewModelHelper;
            // GetValueOrDefault turns a missing template setting into false, so the comparison
            // columns stay hidden.
            this._showCompareWithProductionColumns = viewModelHelper.ProjectTemplate.CompareWithProduction.GetValueOrDefault();
            this.FilterForecastName = BestmixForecastFilter.AllVersions.Name;
            // The status filter starts with the single all-versions entry, which is consistent
            // with FilterOptimizationStatusAllShown being true.
            this.FilterOptimizationStatusValues = new List<MultiblendFormulaOptimizationStatusFilter> { MultiblendFormulaOptimizationStatusFilter.AllVersions };
            this.FilterOptimizationStatusAllShown = true;
            this.LayoutControlUserSettingKey = UserSettingKey.Multiblend_Formulas_LayoutControl;
            this.FormulasGridSettingKey = UserSettingKey.Multiblend_Edit_Formulas_Grid;
            this.ExtraInformationViewModel = extraInformationViewModel;
            var showCompareAnalysis = viewModelHelper.ProjectTemplate.CompareAnalysis;
            var showPrevSolCompare = viewModelHelper.ProjectTemplate.CompareWithPreviousSolution.GetValueOrDefault();
            // Created here rather than in OnInitialized, because OnInitialized adds it to the
            // conductor and subscribes to its detail controller.
            this.SelectedFormulaControl = new RecipeMultiblendSelectedFormulaControlViewModel(
                this._viewModelHelper,
                showSnapshotToggle,
                this._showCompareWithProductionColumns,
                showCompareAnalysis,
                showPrevSolCompare,
                showRootMinMaxColumns,
                rootMinMaxEditable);
            this.FormulasButtonsVisible = true;
        }

        #region Public properties

        /// <summary>
        /// Depends on Entity and its formula type being loaded, because the plural token is read on
        /// every access.
        /// </summary>
        public override NorrorelTranslateToken DisplayToken => this.Entity.ForFormulaType.TranslateTokenPlural;
        /// <summary>
        /// Hides the base property with a cast. The result is null when the parent is some other
        /// view model type.
        /// </summary>
        private RecipeMultiblendEditViewModel ParentViewModel => base.ParentViewModel as RecipeMultiblendEditViewModel;

        private Boolean _SolutionAvailable;
        public Boolean SolutionAvailable
        {
            get => this._SolutionAvailable;
            // Changed only through SolutionAvailabilityChanged, which also forwards the value to
            // the selected-formula control.
            private set
            {
                // Returns early on an unchanged value, so listeners get no redundant notification.
                // Every property in this region follows this pattern.
                if (this._SolutionAvailable == value)
                    return;
                this._SolutionAvailable = value;
                this.OnPropertyChanged(nameof(this.SolutionAvailable));
            }
        }

        private Boolean _FormulasButtonsVisible;
        public Boolean FormulasButtonsVisible
        {
            get => this._FormulasButtonsVisible;
            private set
            {
                if (this._FormulasButtonsVisible == value)
                    return;
                this._FormulasButtonsVisible = value;
                this.OnPropertyChanged(nameof(this.FormulasButtonsVisible));
            }
        }

        public NorrorelUserSettingKey LayoutControlUserSettingKey { get; }

        private IControlUserSetting _LayoutControlUserSetting;
        public IControlUserSetting LayoutControlUserSetting
        {
            get => this._LayoutControlUserSetting;
            set
            {
                if (Equals(this._LayoutControlUserSetting, value))
                    return;
                this._LayoutControlUserSetting = value;
                this.OnPropertyChanged(nameof(this.LayoutControlUserSetting));
            }
        }

        private NorrorelMenuItemCollection _FormulasButtons;
        /// <summary>
        /// OnActivated assigns a new collection instance. Because Equals falls back to reference
        /// equality, that assignment always raises a notification.
        /// </summary>
        public NorrorelMenuItemCollection FormulasButtons
        {
            get => this._FormulasButtons;
            set
            {
                if (Equals(this._FormulasButtons, value))
                    return;
                this._FormulasButtons = value;
                this.OnPropertyChanged(nameof(this.FormulasButtons));
            }
        }

        private NorrorelMenuButton _ActionsButton;
        /// <summary>
        /// Kept private and reused whenever OnActivated rebuilds FormulasButtons around it.
        /// </summary>
        private NorrorelMenuButton ActionsButton
        {
            get => this._ActionsButton;
            set
            {
                if (Equals(this._ActionsButton, value))
                    return;
                this._ActionsButton = value;
                this.OnPropertyChanged(nameof(this.ActionsButton));
            }
        }

        private NorrorelMenuFilterButton _FilterButton;
        private NorrorelMenuFilterButton FilterButton
        {
            get => this._FilterButton;
            set
            {
                if (Equals(this._FilterButton, value))
                    return;
                this._FilterButton = value;
                this.OnPropertyChanged(nameof(this.FilterButton));
            }
        }

        public NorrorelUserSettingKey FormulasGridSettingKey { get; }

        private NorrorelGridContext<RecipeMultiblendRecipeOverviewRow> _FormulasContext;
        public NorrorelGridContext<RecipeMultiblendRecipeOverviewRow> FormulasContext
        {
            get => this._FormulasContext;
            set
            {
                if (Equals(this._FormulasContext, value))
                    return;
                this._FormulasContext = value;
                this.OnPropertyChanged(nameof(this.FormulasContext));
            }
        }

        private RecipeMultiblendRecipeOverviewRowCollection _Formulas;
        public RecipeMultiblendRecipeOverviewRowCollection Formulas
        {
            get => this._Formulas;
            set
            {
                if (Equals(this._Formulas, value))
                    return;
                this._Formulas = value;
                this.OnPropertyChanged(nameof(this.Formulas));
            }
        }

        private NorrorelFilter<RecipeMultiblendRecipeOverviewRow> _FormulaSiteFilter;
        public NorrorelFilter<RecipeMultiblendRecipeOverviewRow> FormulaSiteFilter
        {
            get => this._FormulaSiteFilter;
            set
            {
                if (Equals(this._FormulaSiteFilter, value))
                    return;
                this._FormulaSiteFilter = value;
                this.OnPropertyChanged(nameof(this.FormulaSiteFilter));
            }
        }

        private Int32 _SelectedSiteForFilterId;
        public Int32 SelectedSiteForFilterId
        {
            get => this._SelectedSiteForFilterId;
            set
            {
                if (this._SelectedSiteForFilterId == value)
                    return;
                this._SelectedSiteForFilterId = value;
                this.OnPropertyChanged(nameof(this.SelectedSiteForFilterId));
            }
        }

        private NorrorelFilter<RecipeMultiblendRecipeOverviewRow> _RecipeMultiblendRecipeFilter;
        public NorrorelFilter<RecipeMultiblendRecipeOverviewRow> RecipeMultiblendRecipeFilter
        {
            get => this._RecipeMultiblendRecipeFilter;
            private set
            {
                if (Equals(this._RecipeMultiblendRecipeFilter, value))
                    return;
                this._RecipeMultiblendRecipeFilter = value;
                this.OnPropertyChanged(nameof(this.RecipeMultiblendRecipeFilter));
            }
        }

        private Int32 _SelectedDimensionForFilterId;
        public Int32 SelectedDimensionForFilterId
        {
            get => this._SelectedDimensionForFilterId;
            set
            {
                if (this._SelectedDimensionForFilterId == value)
                    return;
                this._SelectedDimensionForFilterId = value;
                this.OnPropertyChanged(nameof(this.SelectedDimensionForFilterId));
            }
        }

        private NorrorelFilterDropdownContext _RecipeMultiblendFormulaFilterDropdownContext;
        public NorrorelFilterDropdownContext RecipeMultiblendFormulaFilterDropdownContext
        {
            get => this._RecipeMultiblendFormulaFilterDropdownContext;
            private set
            {
                if (Equals(this._RecipeMultiblendFormulaFilterDropdownContext, value))
                    return;
                this._RecipeMultiblendFormulaFilterDropdownContext = value;
                this.OnPropertyChanged(nameof(this.RecipeMultiblendFormulaFilterDropdownContext));
            }
        }

        private String _FilterForecastName;
        public String FilterForecastName
        {
            get => this._FilterForecastName;
            set
            {
                // String.Equals does an ordinal comparison here. A null value differs from any
                // non-null name.
                if (String.Equals(this._FilterForecastName, value))
                    return;
                this._FilterForecastName = value;
                this.OnPropertyChanged(nameof(this.FilterForecastName));
            }
        }

        private List<MultiblendFormulaOptimizationStatusFilter> _FilterOptimizationStatusValues;
        /// <summary>
        /// Equals compares references, so changing the list in place raises no notification. Assign
        /// a new list for the view to update.
        /// </summary>
        public List<MultiblendFormulaOptimizationStatusFilter> FilterOptimizationStatusValues
        {
            get => this._FilterOptimizationStatusValues;
            set
            {
                if (Equals(this._FilterOptimizationStatusValues, value))
                    return;
                this._FilterOptimizationStatusValues = value;
                this.OnPropertyChanged(nameof(this.FilterOptimizationStatusValues));
            }
        }

        private Boolean _FilterOptimizationStatusAllShown;
        public Boolean FilterOptimizationStatusAllShown
        {
            get => this._FilterOptimizationStatusAllShown;
            set
            {
                if (this._FilterOptimizationStatusAllShown == value)
                    return;
                this._FilterOptimizationStatusAllShown = value;
                this.OnPropertyChanged(nameof(this.FilterOptimizationStatusAllShown));
            }
        }

        private NorrorelEnum _FilterForecastToken;
        public NorrorelEnum FilterForecastToken
        {
            get => this._FilterForecastToken;
            private set
            {
                if (Equals(this._FilterForecastToken, value))
                    return;
                this._FilterForecastToken = value;
                this.OnPropertyChanged(nameof(this.FilterForecastToken));
            }
        }

        private NorrorelEnum _FilterOptimizationStatusToken;
        public NorrorelEnum FilterOptimizationStatusToken
        {
            get => this._FilterOptimizationStatusToken;
            private set
            {
                if (Equals(this._FilterOptimizationStatusToken, value))
                    return;
                this._FilterOptimizationStatusToken = value;
                this.OnPropertyChanged(nameof(this.FilterOptimizationStatusToken));
            }
        }

        private List<RecipeMultiblendListRecipeWrapper> _FlyoutRecipeRows;
        /// <summary>
        /// Private setter, so only this class replaces the list, and replacing it with the same
        /// instance raises no notification.
        /// </summary>
        public List<RecipeMultiblendListRecipeWrapper> FlyoutRecipeRows
        {
            get => this._FlyoutRecipeRows;
            private set
            {
                if (Equals(this._FlyoutRecipeRows, value))
                    return;
                this._FlyoutRecipeRows = value;
                this.OnPropertyChanged(nameof(this.FlyoutRecipeRows));
            }
        }

        private RecipeMultiblendSelectedFormulaControlViewModel _SelectedFormulaControl;
        public RecipeMultiblendSelectedFormulaControlViewModel SelectedFormulaControl
        {
            get => this._SelectedFormulaControl;
            set
            {
                if (Equals(this._SelectedFormulaControl, value))
                    return;
                this._SelectedFormulaControl = value;
                this.OnPropertyChanged(nameof(this.SelectedFormulaControl));
            }
        }

        private RecipeMultiblendExtraInformationViewModel _ExtraInformationViewModel;
        public RecipeMultiblendExtraInformationViewModel ExtraInformationViewModel
        {
            get => this._ExtraInformationViewModel;
            set
            {
                if (Equals(this._ExtraInformationViewModel, value))
                    return;
                this._ExtraInformationViewModel = value;
                this.OnPropertyChanged(nameof(this.ExtraInformationViewModel));
            }
        }

        #endregion

        /// <summary>
        /// The steps depend on their order. The rows and context must exist before a row is
        /// selected, and the selection must exist before the filters are applied.
        /// </summary>
        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            // The layout setting is stored under a per-user template key produced by the helper,
            // not under the raw key.
            this.LayoutControlUserSetting = this.UserSettingsService.Controls.GetOrCreateUserSetting(this._viewModelHelper.GetOrCreateUserTemplateKey(this.LayoutControlUserSettingKey));
            // When no value is stored, the null-conditional yields null and the fallback of 2
            // applies. A stored JSON value of 4 gives four decimals.
            this._priceValuesDecimals = this.UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name)?.FromJson<Int32>() ?? 2;
            this._forecastValueDecimals = this.UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipeMultiblend_ConsumptionDecimals.Name)?.FromJson<Int32>() ?? 2;

            var ds = new WorkingDataSet(this.ClientContext);
            // Read only here, so a later change to the working data set's swing setting is not
            // picked up by this view model.
            this._swingEnabled = ds.SwingEnabled();

            await this.InitializeFormulasContext();

            // The AllActive conductor activates both children together, which makes the extra
            // information and the selected formula visible at the same time.
            this.ActiveItem = new Conductor<IScreen>.Collection.AllActive
            {
                Items =
                {
                    this.ExtraInformationViewModel,
                    this.SelectedFormulaControl
                }
            };

            // FirstOrDefault leaves the selection null when there are no rows.
            this.FormulasContext.SelectedItem = this.Formulas.FirstOrDefault();

            this.ApplyFormulaFilters();

            // Paired with the unsubscription in OnCleanup, which keeps the detail controller from
            // holding a reference to this view model.
            this.SelectedFormulaControl.FormulaDetailViewModel.DetailController.EditIncludedRecipeRequested += this.OnEditIncludedRecipeRequested;
        }

        protected override async Task OnCleanup()
        {
            await base.OnCleanup();
            this.SelectedFormulaControl.FormulaDetailViewModel.DetailController.EditIncludedRecipeRequested -= this.OnEditIncludedRecipeRequested;
        }

        /// <summary>
        /// Applies the refreshes that were deferred while the screen was inactive, then clears
        /// their flags.
        /// </summary>
        public override async Task OnActivated()
        {
            await base.OnActivated();

            if (this._refreshFormulaOverview)
            {
                await this.UpdateOverviewRows(this.Formulas);
                if (this._refreshFlyoutRecipeRows)
                {
                    // CreatePlusButton may return null. In that case the collection holds only the
                    // filter and actions buttons, and otherwise the plus button comes first.
                    var plusButton = this.CreatePlusButton();
                    this.FormulasButtons = plusButton == null
                        ? new NorrorelMenuItemCollection { this.FilterButton, this.ActionsButton }
                        : new NorrorelMenuItemCollection { plusButton, this.FilterButton, this.ActionsButton };
                    this._refreshFlyoutRecipeRows = false;
                }
                this._refreshFormulaOverview = false;
            }

            if (this._refreshFormulaDetail)
            {
                // Reloads the detail for the row that is currently selected, which may be null.
                await this.SelectedFormulaChanged(this.FormulasContext.SelectedItem);
                this._refreshFormulaDetail = false;
            }

            // Runs on every activation, whether or not a refresh flag was set.
            this.ApplyFormulaFilters();
        }

        protected override Task OnAfterEntityOpen()
        {
            this._dimensionHelper = new RecipeMultiblendDimensionHelper(this.Entity);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The previous selection is not kept here. After the rebuild, the first row is selected
        /// and its detail reloaded.
        /// </summary>
        protected override async Task OnAfterEntityRefresh()
        {
            await base.OnAfterEntityRefresh();

            await this.InitializeFormulasContext();
            // The snapshot view model is optional, so it is refreshed only when one exists.
            if (this.SelectedFormulaControl.FormulaSnapshotViewModel != null)
                await this.SelectedFormulaControl.FormulaSnapshotViewModel.OnAfterEntityRefresh();
            this.FormulasContext.SelectedItem = this.Formulas.FirstOrDefault();
            await this.SelectedFormulaChanged(this.FormulasContext.SelectedItem);
        }

        public async Task OnAfterDimensionChange()
        {
            await this.InitializeFormulasContext();
            // The rows are updated after the rebuild only when a solution exists and the entity is
            // multi-dimensional.
            if (this.SolutionAvailable && this.Entity.IsMultiDimension)
                await this.UpdateOverviewRows(this.Formulas);

            this.FormulasContext.SelectedItem = this.Formulas.FirstOrDefault();
            await this.SelectedFormulaChanged(this.FormulasContext.SelectedItem);
        }

        /// <summary>
        /// Formulas must be assigned first, because the grid context and the buttons are built
        /// after it.
        /// </summary>
        private async Task InitializeFormulasContext()
        {
            this.Formulas = await this.BuildOverviewRows();
            this.FormulasContext = this.CreateFormulasContext();
            this.CreateAndSetFormulasButtons();
        }

        public async Task SolutionAvailabilityChanged(Boolean available)
        {
            // The value reaches the child control before the initialization check, so the child
            // learns of it even when the detail refresh is deferred.
            this.SolutionAvailable = available;
            this.SelectedFormulaControl.SolutionAvailabilityChanged(available);

            if (!this.IsInitialized)
            {
                this._refreshFormulaDetail = true;
                return;
            }

            // The detail is reloaded here only while the selected-formula control is inactive.
            if (!this.SelectedFormulaControl.IsActive)
                await this.SelectedFormulaChanged(this.FormulasContext.SelectedItem);
        }

        /// <summary>
        /// Marks one overview row as Modified. It does nothing before initialization or when no row
        /// has the given typed id, and with duplicate ids only the first match is marked.
        /// </summary>
        private void SetModifiedRowOptimizationStatus(NorrorelTypedId formulaTypedId)
        {
            if (!this.IsInitialized)
                return;

            var row = this.Formulas.FirstOrDefault(x => x.FormulaTypedId == formulaTypedId);
            row?.SetVisualOptimizationStatus(MultiblendFormulaVisualOptimizationStatus.Modified);
        }

        public void OnMaterialConstraintTypeChanged(MaterialConstraintTypeChangedEventArgs eventArgs)
            => this.SelectedFormulaControl.OnMaterialConstraintTypeChanged(eventArgs);

        public void OnMaterialConstraintValueChanged(NorrorelTypedId mainFormulaTypedId)
            => this.OnMainFormulaCompositionRowChanged(mainFormulaTypedId, FormulaChanges.MaterialConstraints);

        /// <summary>
        /// A swing toggle reports both flags. For example, a material swing change passes
        /// MaterialConstraints | MaterialSwing rather than MaterialSwing alone.
        /// </summary>
        public void OnMaterialSwingActiveValueChanged(NorrorelTypedId mainFormulaTypedId)
            => this.OnMainFormulaCompositionRowChanged(mainFormulaTypedId, FormulaChanges.MaterialConstraints | FormulaChanges.MaterialSwing);

        public void OnConsolidatedCompositionConstraintChanged(NorrorelTypedId mainFormulaTypedId)
            => this.OnMainFormulaCompositionRowChanged(mainFormulaTypedId, FormulaChanges.MaterialConstraints);

        public void OnNutrientConstraintValueChanged(NorrorelTypedId mainFormulaTypedId)
            => this.OnMainFormulaCompositionRowChanged(mainFormulaTypedId, FormulaChanges.NutrientConstraints);

        /// <summary>
        /// Same combination as the material case, so a nutrient swing change is also treated as a
        /// nutrient constraint change.
        /// </summary>
        public void OnNutrientSwingActiveValueChanged(NorrorelTypedId mainFormulaTypedId)
            => this.OnMainFormulaCompositionRowChanged(mainFormulaTypedId, FormulaChanges.NutrientConstraints | FormulaChanges.NutrientSwing);

        /// <summary>
        /// Has no effect while the screen is uninitialized or active.
        /// </summary>
        public void RefreshOverviewOnNextActivate()
        {
            if (this.IsInitialized && !this.IsActive)
                this._refreshFormulaOverview = true;
        }

        /// <summary>
        /// Only sets the flag. OnActivated rebuilds the buttons only when an overview refresh is
        /// pending as well.
        /// </summary>
        public void RefreshFlyoutRecipeRows()
            => this._refreshFlyoutRecipeRows = true;

        public async Task OnAfterSolutionChanged()
        {
            if (!this.IsInitialized)
                return;

            // The selection is captured before the rows are updated, so the same row can be
            // selected again by Id afterwards.
            var selectedRow = this.FormulasContext.SelectedItem;

            await this.UpdateOverviewRows(this.Formulas);
            // The detail is reloaded only when a solution exists, and it uses the captured row
            // rather than the current selection.
            if (this.SolutionAvailable)
                await this.SelectedFormulaChanged(selectedRow);

            if (selectedRow != null)
                this.FormulasContext.SelectedItem = this.Formulas.FirstOrDefault(x => x.Id == selectedRow.Id);
        }

        public async Task OnAfterSnapshotTaken()
        {
            await this.SelectedFormulaControl.OnAfterSnapshotTaken();
        }

        public void OnAfterForecastListChanged()
        {
            // Both flags are set, so the next activation updates the rows and rebuilds the
            // buttons. The overview flag is set only when the screen is initialized and inactive.
            this.RefreshOverviewOnNextActivate();
            this.RefreshFlyoutRecipeRows();
        }

        public void OnAfterBatchWeightChanged()
            => this.SelectedFormulaControl.OnAfterBatchWeightChanged();

        public void OnMainFormulaChanged(NorrorelTypedId formulaTypedId, Boolean setModifiedStatus)
        {
            // The row is marked Modified only on request, but the selected-formula control is
            // always told about the change.
            if (setModifiedStatus)
                this.SetModifiedRowOptimizationStatus(formulaTypedId);

            this.SelectedFormulaControl.OnMainFormulaChanged(formulaTypedId);
        }
    }
}
