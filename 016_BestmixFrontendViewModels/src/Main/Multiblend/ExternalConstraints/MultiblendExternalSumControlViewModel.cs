/*
 * Shows an overview grid of external sum constraints, one row per constraint, and loads per-recipe
 * detail rows for the selected row into a child detail control. The controller fills the row
 * collection in place. The rows are then narrowed by a site filter and by a constraint view choice
 * ("All" or "WithConstraints") that is stored in user settings, and a row is reselected. Refreshes
 * come from initialization, entity refreshes, main formula edits and solution or dimension
 * changes; while the view is inactive, most of them are deferred to the next OnActivated. The
 * _disableRefreshDetail flag keeps selection changes made by the code from loading detail more
 * than once.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.ExternalConstraints;

public class MultiblendExternalSumControlViewModel
  : ViewModelBase,
    IMultiblendExternalSumControlViewModel
{
  /// <summary>
  /// Decimal places for the consumption, minimum, maximum, from and till columns; read once in the
  /// constructor, with 4 when no setting is stored.
  /// </summary>
  private readonly int _consumptionDecimals;
  /// <summary>
  /// Decimal places for the cost per unit column; 2 when no setting is stored.
  /// </summary>
  private readonly int _priceValuesDecimals;
  private readonly IMultiblendExternalConstraintsController _controller;
  private readonly RecipeMultiblendViewModelHelper _viewModelHelper;
  private readonly NorrorelUserSettingKey _externalSumViewFilterSettingKey;
  private readonly NorrorelUserSettingKey _externalSumOverviewGridSettingKey;
  private readonly NorrorelUserSettingKey _layoutControlUserSettingKey;
  /// <summary>
  /// True only while OnInitialized runs. The guards in RefreshExternalConstraints and
  /// ApplySiteFilter accept either this flag or IsInitialized, so the first build can run while
  /// initialization is still in progress.
  /// </summary>
  private bool _isInitializing;
  /// <summary>
  /// Set when a refresh is requested while the view is initialized but inactive; OnActivated runs
  /// the refresh and clears the flag.
  /// </summary>
  private bool _refreshConstraints;
  /// <summary>
  /// While true, SelectedExternalConstraintChanged returns at once. This stops the selection
  /// changes made during a row rebuild or re-filter from each loading detail rows.
  /// </summary>
  private bool _disableRefreshDetail;
  private bool _solutionAvailable;
  /// <summary>
  /// Kept across refreshes so that ApplySiteFilter can reselect the same constraint if it is still
  /// visible.
  /// </summary>
  private NorrorelTypedId _selectedConstraintTypedId;
  private IControlUserSetting _layoutControlUserSetting;
  private NorrorelMenuItemCollection _constraintsButtons;
  private NorrorelGridContext<RecipeMultiblendExternalSumOverviewRow> _overviewContext;
  private RecipeMultiblendExternalSumOverviewRowCollection _overviewRows;
  private NorrorelFilter<RecipeMultiblendExternalSumOverviewRow> _overviewFilter;
  private NorrorelFilter<RecipeMultiblendExternalSumOverviewRow> _overviewSiteFilter;
  /// <summary>
  /// -1 until a site is chosen; rows are marked as matching the site filter only when their SiteId
  /// equals this value.
  /// </summary>
  private int _siteIdForFilter;
  /// <summary>
  /// -1 means no dimension is chosen, which keeps DetailAvailable false.
  /// </summary>
  private int _dimensionIdForFilter;
  private string _constraintViewName;
  private NorrorelEnum _constraintViewToken;
  private NorrorelFilterDropdownContext _multiblendExternalSumFilterDropdownContext;
  private bool _detailAvailable;
  private NorrorelTranslateToken _constraintDetailHeader;
  private RecipeMultiblendExternalSumDetailPerRecipeRowCollection _detailPerRecipeRows;

  public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Sum;

  public bool SolutionAvailable
  {
    get => this._solutionAvailable;
    private set
    {
      if (this._solutionAvailable == value)
        return;
      this._solutionAvailable = value;
      this.OnPropertyChanged(new PropertyChangedEventArgs(nameof (SolutionAvailable)));
    }
  }

  public bool IsBatchProject { get; }

  public NorrorelTypedId SelectedConstraintTypedId
  {
    get => this._selectedConstraintTypedId;
    private set
    {
      if (this._selectedConstraintTypedId == value)
        return;
      this._selectedConstraintTypedId = value;
      this.OnPropertyChanged(new PropertyChangedEventArgs(nameof (SelectedConstraintTypedId)));
    }
  }

  public IControlUserSetting LayoutControlUserSetting
  {
    get => this._layoutControlUserSetting;
    set
    {
      if (object.Equals(this._layoutControlUserSetting, value))
        return;
      this._layoutControlUserSetting = value;
      this.OnPropertyChanged(new PropertyChangedEventArgs(nameof (LayoutControlUserSetting)));
    }
  }

  public NorrorelMenuItemCollection ConstraintsButtons
  {
    get => this._constraintsButtons;
    set
    {
      if (object.Equals(this._constraintsButtons, value))
        return;
      this._constraintsButtons = value;
      this.OnPropertyChanged(new PropertyChangedEventArgs(nameof (ConstraintsButtons)));
    }
  }

  public NorrorelGridContext<RecipeMultiblendExternalSumOverviewRow> OverviewContext
  {
    get => this._overviewContext;
    set
    {
      if (object.Equals(this._overviewContext, value))
        return;
      this._overviewContext = value;
      this.OnPropertyChanged(new PropertyChangedEventArgs(nameof (OverviewContext)));
    }
  }

  public RecipeMultiblendExternalSumOverviewRowCollection OverviewRows
  {
    get => this._overviewRows;
    private set
    {
      if (object.Equals(this._overviewRows, value))
        return;
      this._overviewRows = value;
      this.OnPropertyChanged(new PropertyChangedEventArgs(nameof (OverviewRows)));
    }
  }

  public NorrorelFilter<RecipeMultiblendExternalSumOverviewRow> OverviewFilter
  {
    get => this._overviewFilter;
    set
    {
      if (object.Equals(this._overviewFilter, value))
        return;
      this._overviewFilter = value;
      this.OnPropertyChanged(new PropertyChangedEventArgs(nameof (OverviewFilter)));
    }
  }

  public NorrorelFilter<RecipeMultiblendExternalSumOverviewRow> OverviewSiteFilter
  {
    get => this._overviewSiteFilter;
    set
    {
      if (object.Equals(this._overviewSiteFilter, value))
        return;
      this._overviewSiteFilter = value;
      this.OnPropertyChanged(new PropertyChangedEventArgs(nameof (OverviewSiteFilter)));
    }
  }

  public int FormulaSiteIdForFilter
  {
    get => this._siteIdForFilter;
    set
    {
      if (this._siteIdForFilter == value)
        return;
      this._siteIdForFilter = value;
      this.OnPropertyChanged(new PropertyChangedEventArgs(nameof (FormulaSiteIdForFilter)));
    }
  }

  public int DimensionIdForFilter
  {
    get => this._dimensionIdForFilter;
    set
    {
      if (this._dimensionIdForFilter == value)
        return;
      this._dimensionIdForFilter = value;
      this.OnPropertyChanged(new PropertyChangedEventArgs(nameof (DimensionIdForFilter)));
    }
  }

  public string ConstraintViewName
  {
    get => this._constraintViewName;
    set
    {
      if (string.Equals(this._constraintViewName, value, StringComparison.Ordinal))
        return;
      this._constraintViewName = value;
      this.OnPropertyChanged(new PropertyChangedEventArgs(nameof (ConstraintViewName)));
    }
  }

  public NorrorelEnum ConstraintViewToken
  {
    get => this._constraintViewToken;
    private set
    {
      if (object.Equals(this._constraintViewToken, value))
        return;
      this._constraintViewToken = value;
      this.OnPropertyChanged(new PropertyChangedEventArgs(nameof (ConstraintViewToken)));
    }
  }

  public NorrorelFilterDropdownContext MultiblendExternalSumFilterDropdownContext
  {
    get => this._multiblendExternalSumFilterDropdownContext;
    private set
    {
      if (object.Equals(this._multiblendExternalSumFilterDropdownContext, value))
        return;
      this._multiblendExternalSumFilterDropdownContext = value;
      this.OnPropertyChanged(new PropertyChangedEventArgs(nameof (MultiblendExternalSumFilterDropdownContext)));
    }
  }

  public bool DetailAvailable
  {
    get => this._detailAvailable;
    private set
    {
      if (this._detailAvailable == value)
        return;
      this._detailAvailable = value;
      this.OnPropertyChanged(new PropertyChangedEventArgs(nameof (DetailAvailable)));
    }
  }

  public NorrorelTranslateToken ConstraintDetailHeader
  {
    get => this._constraintDetailHeader;
    private set
    {
      if (object.Equals(this._constraintDetailHeader, value))
        return;
      this._constraintDetailHeader = value;
      this.OnPropertyChanged(new PropertyChangedEventArgs(nameof (ConstraintDetailHeader)));
    }
  }

  public RecipeMultiblendExternalSumDetailPerRecipeRowCollection DetailPerRecipeRows
  {
    get => this._detailPerRecipeRows;
    private set
    {
      if (object.Equals(this._detailPerRecipeRows, value))
        return;
      this._detailPerRecipeRows = value;
      this.OnPropertyChanged(new PropertyChangedEventArgs(nameof (DetailPerRecipeRows)));
    }
  }

  public IMultiblendExternalSumDetailPerRecipeControlViewModel ExternalSumDetailControl { get; }

  public MultiblendExternalSumControlViewModel(
    IMultiblendExternalConstraintsController externalConstraintsController,
    RecipeMultiblendViewModelHelper viewModelHelper,
    NorrorelUserSettingKey externalSumViewFilterSettingKey,
    NorrorelUserSettingKey externalSumOverviewGridSettingKey,
    NorrorelUserSettingKey layoutControlUserSettingKey,
    NorrorelUserSettingKey externalSumDetailPerRecipeGridSettingKey,
    bool isSwingApplicable,
    bool isSwingTypeRecipe,
    bool isBatchProject,
    bool showRootMinMaxColumns,
    bool rootMinMaxEditable)
  {
    this._controller = externalConstraintsController;
    this._viewModelHelper = viewModelHelper;
    this._externalSumViewFilterSettingKey = externalSumViewFilterSettingKey;
    this._externalSumOverviewGridSettingKey = externalSumOverviewGridSettingKey;
    this._layoutControlUserSettingKey = layoutControlUserSettingKey;
    this.IsBatchProject = isBatchProject;
    // Both filters start at -1, so no dimension counts as chosen and detail stays unavailable
    // until one is set.
    this.FormulaSiteIdForFilter = -1;
    this.DimensionIdForFilter = -1;
    // Passed to the detail control unchanged as its apply-swing-constraints value.
    bool applySwingConstraintsSettingValue = isSwingApplicable;
    this.ExternalSumDetailControl = (IMultiblendExternalSumDetailPerRecipeControlViewModel) new MultiblendExternalSumDetailPerRecipeControlViewModel(externalConstraintsController, externalSumDetailPerRecipeGridSettingKey, false, false, this._viewModelHelper.Entity.CalculateWithSwingConstraints, applySwingConstraintsSettingValue, showRootMinMaxColumns, rootMinMaxEditable);
    // The stored value is parsed as a JSON integer; a missing setting gives null through the
    // null-conditional call and falls back to 4.
    this._consumptionDecimals = this.UserSettingsService.Data.GetValueForKey(Bestmix.Domain.NorrorelEnums.UserSettingKey.UserSettingsRecipeMultiblend_ConsumptionDecimals.Name)?.FromJson<int>() ?? 4;
    this._priceValuesDecimals = this.UserSettingsService.Data.GetValueForKey(Bestmix.Domain.NorrorelEnums.UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name)?.FromJson<int>() ?? 2;
  }

  public override async Task OnInitialized()
  {
    await base.OnInitialized();
    // Must be set before InitializeExternalSum, whose refresh and filter steps are guarded on it.
    this._isInitializing = true;
    this.LayoutControlUserSetting = this.UserSettingsService.Controls.GetOrCreateUserSetting(this._layoutControlUserSettingKey);
    // Read before InitializeExternalSum, because the filter dropdown and both grid filters built
    // there depend on the view name.
    this.ConstraintViewName = this.GetConstraintViewFilterName();
    await this.InitializeExternalSum();
    // Subscribed only after the first build, so a formula edit can't trigger a refresh on a grid
    // that has not been built yet.
    this._controller.MainFormulaEdited += new EventHandler<EventArgs>(this.OnMainFormulaEdited);
    this._isInitializing = false;
  }

  public override async Task OnActivated()
  {
    await base.OnActivated();
    // Only a refresh deferred by RefreshOnNextActivate is run here; the flag is cleared after the
    // refresh completes.
    if (!this._refreshConstraints)
      return;
    await this.RefreshExternalConstraints();
    this._refreshConstraints = false;
  }

  public async Task OnAfterEntityRefresh()
  {
    // Before initialization, OnInitialized builds the rows itself, so nothing is done here.
    if (!this.IsInitialized)
      return;
    // Replaces the row collection and grid context entirely instead of only refreshing the
    // existing rows.
    await this.InitializeExternalSum();
  }

  protected override async Task OnCleanup()
  {
    await base.OnCleanup();
    // Removing with a new delegate instance works because delegate equality compares target and
    // method.
    this._controller.MainFormulaEdited -= new EventHandler<EventArgs>(this.OnMainFormulaEdited);
  }

  /// <summary>
  /// Uses async void to match the EventHandler signature. Unlike RefreshInstantlyOrDelayed, it
  /// refreshes at once even when the view is inactive, limited only by the initialization guard
  /// inside.
  /// </summary>
  private async void OnMainFormulaEdited(object? sender, EventArgs e) => await this.RefreshExternalConstraints();

  private string GetConstraintViewFilterName()
  {
    // Falls back to the "All" view when no choice has been stored for this key.
    return this.UserSettingsService.Data.GetValueForKey(this._externalSumViewFilterSettingKey.Name) ?? BestmixMultiblendViewExternalConstraints.All.Name;
  }

  private async Task InitializeExternalSum()
  {
    // A new empty collection is set before the context is created, because the context reads rows
    // through a lambda over OverviewRows and the controller fills this same collection in place.
    this.OverviewRows = new RecipeMultiblendExternalSumOverviewRowCollection();
    this.OverviewContext = this.CreateOverviewContext();
    this.CreateAndSetConstraintsButtons();
    await this.RefreshExternalConstraints();
  }

  private async Task RefreshExternalConstraints()
  {
    // Skipped before initialization starts; once IsInitialized is true, it runs whether or not the
    // view is active.
    if (!this._isInitializing && !this.IsInitialized)
      return;
    // Marks the overview grid busy for the whole rebuild; the indicator ends when the using block
    // is disposed.
    using (new BusyIndicator((INorrorelViewModel) this, (ICanBeBusy) this.OverviewContext))
    {
      // Suppresses detail loading while the controller rebuilds the rows and ApplySiteFilter
      // clears and reselects a row.
      this._disableRefreshDetail = true;
      await this._controller.BuildExternalSumOverviewRows(this.OverviewRows);
      this.ApplySiteFilter();
      this._disableRefreshDetail = false;
      // After suppression ends, detail is loaded once for the final selection, and only when a
      // solution exists.
      if (this.SolutionAvailable)
        await this.SelectedExternalConstraintChanged(this.OverviewContext.SelectedItem);
    }
  }

  private void ApplySiteFilter()
  {
    if (!this._isInitializing && !this.IsInitialized)
      return;
    // Clearing the selection first keeps a row hidden by the new site no longer selected;
    // suppression keeps these intermediate changes from loading detail.
    this._disableRefreshDetail = true;
    this.OverviewContext.SelectedItem = (RecipeMultiblendExternalSumOverviewRow) null;
    NorrorelFilter<RecipeMultiblendExternalSumOverviewRow> siteFilter = new NorrorelFilter<RecipeMultiblendExternalSumOverviewRow>((System.Linq.Expressions.Expression<Func<RecipeMultiblendExternalSumOverviewRow, object>>) (x => (object) x.HasFormulasForSiteFilter), NorrorelFilterOperator.IsEqualTo, (object) true);
    // Recomputes each row's site flag. For example, with FormulaSiteIdForFilter 3, a row with
    // SiteId 3 gets true and a row with SiteId 5 gets false.
    this.OverviewRows.ForEach<RecipeMultiblendExternalSumOverviewRow>((System.Action<RecipeMultiblendExternalSumOverviewRow>) (row => row.HasFormulasForSiteFilter = row.SiteId == this.FormulaSiteIdForFilter));
    this.OverviewSiteFilter = siteFilter;
    // Must follow the assignment of OverviewSiteFilter, because the combined grid filter is built
    // from it.
    this.ApplyExternalConstraintFilter();
    // Passes the same site to the detail control so both parts show that site.
    this.ApplyExternalSumDetailFilter(this.FormulaSiteIdForFilter);
    Predicate<RecipeMultiblendExternalSumOverviewRow> filterPredicate;
    // The predicate repeats the grid's filters in code, so the row chosen below is one the grid
    // actually shows; an unknown view name throws.
    if (this.ConstraintViewName == BestmixMultiblendViewExternalConstraints.WithConstraints.Name)
      filterPredicate = (Predicate<RecipeMultiblendExternalSumOverviewRow>) (x => x.HasFormulasForSiteFilter && x.HasConstraint);
    else if (this.ConstraintViewName == BestmixMultiblendViewExternalConstraints.All.Name)
      filterPredicate = (Predicate<RecipeMultiblendExternalSumOverviewRow>) (x => x.HasFormulasForSiteFilter);
    else
      throw new NotImplementedException("ConstraintViewName " + this.ConstraintViewName);
    // Prefers the previously selected constraint, but only if its row passes the predicate;
    // otherwise this yields null.
    if (this.SelectedConstraintTypedId != (NorrorelTypedId) null)
      this.OverviewContext.SelectedItem = this.OverviewRows.Where<RecipeMultiblendExternalSumOverviewRow>((Func<RecipeMultiblendExternalSumOverviewRow, bool>) (x => x.ConstraintTypedId == this.SelectedConstraintTypedId)).FirstOrDefault<RecipeMultiblendExternalSumOverviewRow>((Func<RecipeMultiblendExternalSumOverviewRow, bool>) (x => filterPredicate(x)));
    // Falls back to the first visible row, or leaves the selection null when no row passes.
    if (this.OverviewContext.SelectedItem == null)
      this.OverviewContext.SelectedItem = this.OverviewRows.FirstOrDefault<RecipeMultiblendExternalSumOverviewRow>((Func<RecipeMultiblendExternalSumOverviewRow, bool>) (x => filterPredicate(x)));
    // Resets the flag here as well, so a call from OnAfterSiteFilterSelected, where it was false
    // before, ends with it false.
    this._disableRefreshDetail = false;
  }

  private void ApplyExternalSumDetailFilter(int selectedSiteId)
  {
    this.ExternalSumDetailControl.OnAfterSiteFilterSelected(selectedSiteId);
  }

  private void ApplyExternalConstraintFilter()
  {
    // An empty filter for the "All" view, so only the site filter takes effect.
    NorrorelFilter<RecipeMultiblendExternalSumOverviewRow> filter = new NorrorelFilter<RecipeMultiblendExternalSumOverviewRow>();
    if (this.ConstraintViewName == BestmixMultiblendViewExternalConstraints.WithConstraints.Name)
      filter.AddFilterField(NorrorelBooleanOperator.And, (System.Linq.Expressions.Expression<Func<RecipeMultiblendExternalSumOverviewRow, object>>) (x => (object) x.HasConstraint), NorrorelFilterOperator.IsEqualTo, (object) true);
    // Combines the site filter and the view filter with AND; the grid reads the result through its
    // DynamicFixedFilter lambda.
    this.OverviewFilter = new NorrorelFilter<RecipeMultiblendExternalSumOverviewRow>(NorrorelBooleanOperator.And, this.OverviewSiteFilter, (INorrorelFilter) filter);
  }

  public async Task SolutionAvailabilityChanged(bool available)
  {
    this.SolutionAvailable = available;
    // Detail availability is recomputed on every change, including loss of the solution.
    this.SetDetailAvailability(this.SolutionAvailable, this.DimensionIdForFilter);
    // When the solution becomes unavailable, the rows are not refreshed; only DetailAvailable
    // drops.
    if (!this.IsInitialized || !available)
      return;
    await this.RefreshInstantlyOrDelayed();
  }

  private void SetDetailAvailability(bool solutionAvailable, int dimensionId)
  {
    // Needs both a solution and a chosen dimension. For example, solution true with dimension -1
    // gives false, and with dimension 7 gives true.
    this.DetailAvailable = solutionAvailable && dimensionId != -1;
  }

  public async void OnMaterialSwingActiveValueChanged(ExternalMaterialSwingActiveValueChangedEventArgs eventArgs)
  {
    // Only acts when the view is initialized but not active.
    if (this.IsInitialized && !this.IsActive)
    {
      // Null when there is no context or no selected row, so the comparison below treats that case
      // as a mismatch and returns.
      int? selectedId = this.OverviewContext?.SelectedItem?.Id;
      if (selectedId != eventArgs.ConstraintId)
        return;
      // Reloads detail only for the row whose Id equals the event's ConstraintId.
      await this.SelectedExternalConstraintChanged(this.OverviewContext?.SelectedItem);
    }
  }

  public void OnAfterApplySwingConstraintsSettingChanged(string applySwingConstraintsSettingName)
  {
    this.ExternalSumDetailControl.OnAfterApplySwingConstraintsSettingChanged(applySwingConstraintsSettingName);
  }

  public async Task OnAfterSiteFilterSelected(int siteId)
  {
    // Stored first, because ApplySiteFilter reads FormulaSiteIdForFilter.
    this.FormulaSiteIdForFilter = siteId;
    this.ApplySiteFilter();
    // ApplySiteFilter suppresses detail loading, so detail for the new selection is loaded
    // explicitly here.
    if (!this.IsInitialized || !this.SolutionAvailable)
      return;
    await this.SelectedExternalConstraintChanged(this.OverviewContext.SelectedItem);
  }

  public async Task OnAfterDimensionFilterSelected(int dimensionId)
  {
    // Only detail availability and the child control are updated; the overview rows are not
    // rebuilt.
    this.DimensionIdForFilter = dimensionId;
    this.SetDetailAvailability(this.SolutionAvailable, this.DimensionIdForFilter);
    await this.ExternalSumDetailControl.OnAfterDimensionFilterSelected(dimensionId);
  }

  /// <summary>
  /// Dimension and solution changes refresh now when the view is active, otherwise at the next
  /// activation.
  /// </summary>
  public Task OnAfterDimensionChange() => this.RefreshInstantlyOrDelayed();

  /// <summary>
  /// Only defers a refresh; nothing is recorded while the view is active.
  /// </summary>
  public void OnAfterBatchWeightChanged() => this.RefreshOnNextActivate();

  public Task OnAfterSolutionChanged() => this.RefreshInstantlyOrDelayed();

  public void RefreshOnNextActivate()
  {
    // Nothing is recorded before initialization, since OnInitialized builds the rows anyway, or
    // while the view is active.
    if (!this.IsInitialized || this.IsActive)
      return;
    this._refreshConstraints = true;
  }

  protected async Task RefreshInstantlyOrDelayed()
  {
    // Refreshes now only when both initialized and active; every other case goes through
    // RefreshOnNextActivate.
    if (this.IsInitialized && this.IsActive)
      await this.RefreshExternalConstraints();
    else
      this.RefreshOnNextActivate();
  }

  private NorrorelGridContext<RecipeMultiblendExternalSumOverviewRow> CreateOverviewContext()
  {
    NorrorelGridContext<RecipeMultiblendExternalSumOverviewRow> overviewContext = new NorrorelGridContext<RecipeMultiblendExternalSumOverviewRow>();
    // Batch projects get only the Code, Description, hidden ExtendedDescription and Consumption
    // columns; Use, Min, Max, Cost/Unit, From and Till are added only outside batch projects.
    if (!this.IsBatchProject)
    {
      // Editable check box; each edit is forwarded to the controller with the field name "Use".
      overviewContext.AddFieldCheckBox(BestmixToken.Field_Use, (System.Linq.Expressions.Expression<Func<RecipeMultiblendExternalSumOverviewRow, object>>) (x => (object) x.Use), true, (Func<RowCellValue, Task>) (arg => this.SetGlobalExternalConstraintValue("Use", arg)));
    }
    overviewContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, (System.Linq.Expressions.Expression<Func<RecipeMultiblendExternalSumOverviewRow, IComparable>>) (x => x.Code));
    overviewContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, (System.Linq.Expressions.Expression<Func<RecipeMultiblendExternalSumOverviewRow, IComparable>>) (x => x.Description));
    overviewContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, (System.Linq.Expressions.Expression<Func<RecipeMultiblendExternalSumOverviewRow, IComparable>>) (x => x.ExtendedDescription)).WithIsVisible(false);
    // The restriction decoration depends on consumption, minimum and maximum together, so the same
    // three fields are given to each decorated column.
    System.Linq.Expressions.Expression<Func<RecipeMultiblendExternalSumOverviewRow, object>>[] fieldsToUpdateReadOnly = new System.Linq.Expressions.Expression<Func<RecipeMultiblendExternalSumOverviewRow, object>>[3]
    {
      (System.Linq.Expressions.Expression<Func<RecipeMultiblendExternalSumOverviewRow, object>>) (x => x.VisualConsumption),
      (System.Linq.Expressions.Expression<Func<RecipeMultiblendExternalSumOverviewRow, object>>) (x => x.VisualMinimum),
      (System.Linq.Expressions.Expression<Func<RecipeMultiblendExternalSumOverviewRow, object>>) (x => x.VisualMaximum)
    };
    // Read-only consumption column, decorated with the field name "VisualAmountOnType".
    overviewContext.AddFieldNumeric(BestmixToken.Field_Consumption, (System.Linq.Expressions.Expression<Func<RecipeMultiblendExternalSumOverviewRow, object>>) (x => x.VisualConsumption), false, numberOfDecimals: new int?(this._consumptionDecimals)).WithDecorator<RecipeMultiblendExternalSumOverviewRow>((Func<RowCellValue<RecipeMultiblendExternalSumOverviewRow>, NorrorelGridCellDecoration>) (x => ExternalConstraintOverviewRestrictionsDecorator(x, "VisualAmountOnType")), fieldsToUpdateReadOnly);
    if (!this.IsBatchProject)
    {
      // Editable minimum and maximum columns; edits go through SetGlobalExternalConstraintValue
      // with their own field names.
      overviewContext.AddFieldNumeric(NorrorelTranslateToken.Field_Min, (System.Linq.Expressions.Expression<Func<RecipeMultiblendExternalSumOverviewRow, object>>) (x => (object) x.VisualMinimum), true, new int?(this._consumptionDecimals), (Func<RowCellValue, Task>) (arg => this.SetGlobalExternalConstraintValue("VisualMinimum", arg))).WithDecorator<RecipeMultiblendExternalSumOverviewRow>((Func<RowCellValue<RecipeMultiblendExternalSumOverviewRow>, NorrorelGridCellDecoration>) (x => ExternalConstraintOverviewRestrictionsDecorator(x, "VisualMinimum")), fieldsToUpdateReadOnly);
      overviewContext.AddFieldNumeric(NorrorelTranslateToken.Field_Max, (System.Linq.Expressions.Expression<Func<RecipeMultiblendExternalSumOverviewRow, object>>) (x => (object) x.VisualMaximum), true, new int?(this._consumptionDecimals), (Func<RowCellValue, Task>) (arg => this.SetGlobalExternalConstraintValue("VisualMaximum", arg))).WithDecorator<RecipeMultiblendExternalSumOverviewRow>((Func<RowCellValue<RecipeMultiblendExternalSumOverviewRow>, NorrorelGridCellDecoration>) (x => ExternalConstraintOverviewRestrictionsDecorator(x, "VisualMaximum")), fieldsToUpdateReadOnly);
      overviewContext.AddFieldNumeric(BestmixToken.Field_CostUnit, (System.Linq.Expressions.Expression<Func<RecipeMultiblendExternalSumOverviewRow, object>>) (x => x.VisualCostPerUnit), false, numberOfDecimals: new int?(this._priceValuesDecimals));
      overviewContext.AddFieldNumeric(BestmixToken.Field_From, (System.Linq.Expressions.Expression<Func<RecipeMultiblendExternalSumOverviewRow, object>>) (x => x.VisualFrom), false, numberOfDecimals: new int?(this._consumptionDecimals));
      overviewContext.AddFieldNumeric(BestmixToken.Field_Till, (System.Linq.Expressions.Expression<Func<RecipeMultiblendExternalSumOverviewRow, object>>) (x => x.VisualTill), false, numberOfDecimals: new int?(this._consumptionDecimals));
    }
    overviewContext.IsMultiSelect = false;
    // Rows and fixed filter are supplied as lambdas over this view model's properties rather than
    // as fixed values, so replacing OverviewFilter changes what the filter lambda yields.
    overviewContext.DynamicItems = (System.Linq.Expressions.Expression<Func<System.Collections.Generic.IEnumerable<RecipeMultiblendExternalSumOverviewRow>>>) (() => this.OverviewRows);
    overviewContext.DynamicFixedFilter = (System.Linq.Expressions.Expression<Func<INorrorelFilter>>) (() => (INorrorelFilter) this.OverviewFilter);
    // User selections go through SelectedExternalConstraintChanged; this is why the code
    // suppresses it while setting SelectedItem itself.
    overviewContext.SelectedItemChanged = new Func<RecipeMultiblendExternalSumOverviewRow, Task>(this.SelectedExternalConstraintChanged);
    overviewContext.EnableCustomRowColoring = true;
    overviewContext.UserSettings = (IControlUserSetting) this.UserSettingsService.Controls.GetOrCreateUserSetting(this._externalSumOverviewGridSettingKey);
    overviewContext.ShowAutoFilterRow = true;
    // The empty-state view is chosen through DetermineCurrentEmptyStateCallback.
    NorrorelGridControlEmptyStatesManager emptyStatesManager = NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(new System.Action<INorrorelGridContext, bool>(this.DetermineCurrentEmptyStateCallback), Norrorel.Framework.Frontend.Classes.EmptyStatesView.EEmptyStatesViewSize.Normal);
    overviewContext.WithEmptyStatesManager((IManageGridControlEmptyStates) emptyStatesManager);
    return overviewContext;
  }

  private void DetermineCurrentEmptyStateCallback(
    INorrorelGridContext ctx,
    bool gridFiltersActive)
  {
    // A held state is left unchanged.
    if (ctx.EmptyStatesManager.HoldCurrentState)
      return;
    // Shows "no results" when grid filters or a view other than "All" could hide rows, and "empty"
    // only for the unfiltered "All" view.
    if (gridFiltersActive || this.ConstraintViewName != BestmixMultiblendViewExternalConstraints.All.Name)
      ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.NoResults);
    else
      ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);
  }

  private static NorrorelGridCellDecoration ExternalConstraintOverviewRestrictionsDecorator(
    RowCellValue arg,
    string fieldName)
  {
    // The row's minimum, maximum and consumption, together with the column's field name, are
    // passed to the shared RestrictionsDecorator.
    RecipeMultiblendExternalSumOverviewRow currentRow = (RecipeMultiblendExternalSumOverviewRow) arg.CurrentRow;
    double? minimum = currentRow.VisualMinimum;
    double? maximum = currentRow.VisualMaximum;
    double? visualConsumption = currentRow.VisualConsumption;
    RestrictionsDecoratorArg decoratorArgs = new RestrictionsDecoratorArg(fieldName, minimum, maximum, null, null, visualConsumption, currentRow);
    return CommonGridCellDecorators.RestrictionsDecorator(decoratorArgs);
  }

  private async Task SetGlobalExternalConstraintValue(string fieldName, RowCellValue arg)
  {
    // Conditional formatting on the overview grid is off while the edit is sent to the controller
    // and is restored on dispose.
    using (new ConditionalFormattingDisabler((INorrorelGridContext) this.OverviewContext))
    {
      // The edit carries the row Id, the current site and dimension filter values, the field name
      // and the new cell value.
      RecipeMultiblendSetGlobalExternalSumConstraintValueArg args = new RecipeMultiblendSetGlobalExternalSumConstraintValueArg(((RecipeMultiblendExternalSumOverviewRow) arg.CurrentRow).Id, this.FormulaSiteIdForFilter, this.DimensionIdForFilter, fieldName, arg.CellValue);
      await this._controller.OnGlobalExternalSumConstraintValueEdited(args);
    }
  }

  private void CreateAndSetConstraintsButtons()
  {
    NorrorelMenuItemCollection itemCollection = new NorrorelMenuItemCollection();
    // Batch projects get an empty collection with no view filter button.
    if (!this.IsBatchProject)
    {
      NorrorelMenuFilterButton constraintsFilterButton = new NorrorelMenuFilterButton(this.CreateConstraintsFilterContext());
      // Called once right after creation, as OnConstraintViewFilterEdited also does after each
      // change.
      constraintsFilterButton.Filtercontext.FilterEdited();
      itemCollection.Add(constraintsFilterButton);
    }
    this.ConstraintsButtons = itemCollection;
  }

  private NorrorelFilterDropdownContext CreateConstraintsFilterContext()
  {
    NorrorelFilterDropdownContext filterDropdownContext = new NorrorelFilterDropdownContext();
    // Offers every view value, with the current view name preselected through GetByName, and
    // routes edits to OnConstraintViewFilterEdited.
    filterDropdownContext.AddEnumFilterCheckFieldsOr<BestmixMultiblendViewExternalConstraints>((IEnumerable<BestmixMultiblendViewExternalConstraints>) this.GetConstraintViewFilterOptions(), BestmixMultiblendViewExternalConstraints.GetByName(this.ConstraintViewName), BestmixToken.UiLabel_ConstraintsView, new Func<FilterArgs, Task>(this.OnConstraintViewFilterEdited));
    filterDropdownContext.DefaultFilterValues.Add((NorrorelEnum) BestmixMultiblendViewExternalConstraints.All);
    // Must be set before the selected values are keyed by it here and in
    // OnConstraintViewFilterEdited.
    this.ConstraintViewToken = BestmixToken.UiLabel_ConstraintsView;
    filterDropdownContext.SelectedFilterValues.Add(this.ConstraintViewToken, new System.Collections.Generic.HashSet<string>());
    // The selected set holds exactly one name, the current view.
    filterDropdownContext.SelectedFilterValues[this.ConstraintViewToken].Add(this.ConstraintViewName);
    this.MultiblendExternalSumFilterDropdownContext = filterDropdownContext;
    return this.MultiblendExternalSumFilterDropdownContext;
  }

  private System.Collections.Generic.List<BestmixMultiblendViewExternalConstraints> GetConstraintViewFilterOptions()
  {
    return BestmixMultiblendViewExternalConstraints.GetAll();
  }

  private Task OnConstraintViewFilterEdited(FilterArgs arg)
  {
    // The edited field's name becomes the new view name, and it is stored so that
    // GetConstraintViewFilterName returns it at the next initialization.
    this.ConstraintViewName = arg.FilterFieldName;
    this.UserSettingsService.Data.SetValueForKey(this._externalSumViewFilterSettingKey.Name, this.ConstraintViewName);
    // Cleared before adding, so the selected set always holds just the current view.
    this.MultiblendExternalSumFilterDropdownContext.SelectedFilterValues[this.ConstraintViewToken].Clear();
    this.MultiblendExternalSumFilterDropdownContext.SelectedFilterValues[this.ConstraintViewToken].Add(this.ConstraintViewName);
    ((NorrorelMenuFilterButton) this.ConstraintsButtons.OfType<NorrorelMenuFilterButton>().First<NorrorelMenuFilterButton>()).Filtercontext.FilterEdited();
    // Only the grid filter is rebuilt here; the current selection is not reselected as
    // ApplySiteFilter would do.
    this.ApplyExternalConstraintFilter();
    return Task.CompletedTask;
  }

  public void ClearSensitivity()
  {
    // Clears the overview rows first, then the detail control.
    this.ClearAllSensitivity();
    this.ExternalSumDetailControl?.ClearAllSensitivity();
  }

  private static void ClearSensitivity(RecipeMultiblendExternalSumOverviewRow row)
  {
  }

  public void ClearAllSensitivity()
  {
    // Null-conditional because OverviewRows is null until InitializeExternalSum runs.
    this.OverviewRows?.ForEach<RecipeMultiblendExternalSumOverviewRow>(new System.Action<RecipeMultiblendExternalSumOverviewRow>(MultiblendExternalSumControlViewModel.ClearSensitivity));
  }

  private async Task SelectedExternalConstraintChanged(
    RecipeMultiblendExternalSumOverviewRow row)
  {
    // Suppressed during rebuilds and site filtering; those callers load detail themselves
    // afterwards.
    if (this._disableRefreshDetail)
      return;
    // The detail is cleared and the header reset before any check, so a null row or unavailable
    // detail leaves an empty detail part.
    this.ExternalSumDetailControl.Clear();
    this.ConstraintDetailHeader = NorrorelTranslateToken.NullToken;
    if (row == null)
      return;
    // Remembered even when detail is unavailable, so ApplySiteFilter can restore this selection
    // later.
    this.SelectedConstraintTypedId = row.ConstraintTypedId;
    if (!this.DetailAvailable)
      return;
    this.ConstraintDetailHeader = row?.ConstraintDetailHeader ?? NorrorelTranslateToken.NullToken;
    // The controller builds the per-recipe rows for the selected constraint; they are stored and
    // then handed to the detail control.
    this.DetailPerRecipeRows = await this._controller.BuildExternalSumDetailRows(this.SelectedConstraintTypedId);
    await this.ExternalSumDetailControl.InitializeDetail(this.DetailPerRecipeRows);
  }
}
