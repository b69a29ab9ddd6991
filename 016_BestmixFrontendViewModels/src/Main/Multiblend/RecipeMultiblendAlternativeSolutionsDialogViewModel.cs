/*
 * Dialog view model that lists the alternative multiblend solutions from an optimization result
 * and, for the chosen one, shows a bin-allocation grid of materials, narrowed by site and
 * dimension filters. The controller turns the result into solution items, fills DetailRows for a
 * given solution index and dimension, and returns the constraint ids per site that become the
 * grid's allocation columns. The constructor sets up state and filter buttons, OnInitialized loads
 * the solutions, and each filter change reloads solutions, rows and the grid definition. Applying
 * tells the controller which index was chosen and then closes the dialog.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.GridSortHandlers;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Materials;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;
using System.Linq.Expressions;
using System.Windows.Input;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend;

public class RecipeMultiblendAlternativeSolutionsDialogViewModel : DialogViewModelBase
{
    #region Fields

    private readonly RecipeMultiblendAlternativeSolutionsResult _alternativeSolutionsResult;
    private readonly IMultiblendAlternativeSolutionsController _solutionsController;
    private readonly NorrorelUserSettingKey _layoutControlUserSettingKey;
    private readonly NorrorelUserSettingKey _detailGridSettingKey;
    private readonly int _consumptionDecimals;
    private readonly List<ListSite> _sitesForFilter;
    private readonly List<ListDimension> _dimensionsForFilter;
    /// <summary>
    /// Product-consumption columns are added only when this is true and the UseProducts feature is
    /// enabled as well.
    /// </summary>
    private readonly bool _showCompareWithProductionColumns;

    #endregion

    #region Constructors

    public RecipeMultiblendAlternativeSolutionsDialogViewModel(
        double? singleblendObjectiveValue,
        RecipeMultiblendAlternativeSolutionsResult alternativeSolutionsResult,
        List<ListSite> sitesForFilter,
        List<ListDimension> dimensionsForFilter,
        int selectedSiteFilterId,
        int? selectedDimensionFilterId,
        RecipeMultiblendViewModelHelper viewModelHelper,
        NorrorelUserSettingKey layoutControlUserSettingKey,
        NorrorelUserSettingKey detailGridSettingKey)
    {
        _alternativeSolutionsResult = alternativeSolutionsResult;
        _layoutControlUserSettingKey = layoutControlUserSettingKey;
        _detailGridSettingKey = detailGridSettingKey;
        _sitesForFilter = sitesForFilter;
        _dimensionsForFilter = dimensionsForFilter;
        _showCompareWithProductionColumns = viewModelHelper.ProjectTemplate.CompareWithProduction ?? false;
        // A missing setting falls back to 4 consumption decimals here and to 2 price decimals on
        // the next line; currency may end up null if the working data set has none.
        _consumptionDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipeMultiblend_ConsumptionDecimals.Name)?.FromJson<int>() ?? 4;
        var decimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name)?.FromJson<int>() ?? 2;
        var currency = new WorkingDataSet(ClientContext)?.Currency?.DescriptionOrNoDescription;
        _solutionsController = new MultiblendAlternativeSolutionsController(singleblendObjectiveValue, viewModelHelper, decimals, currency);
        UseModernStyle = false;
        // -1 means no solution is selected; the backing field starts at 0, so this assignment
        // passes the setter's equality check and raises its notifications.
        SelectedSolutionIndex = -1;
        SolutionDisplayToken = BestmixToken.UILabel_Results;
        ConfirmOverrideToken = BestmixToken.Button_ApplyChosenSolution;
        DialogUserSettingKey = UserSettingKey.Multiblend_Snapshot_TakeSnapshot_Dialog;
        DetailRows = new RecipeMultiblendMaterialBinAllocationRowCollection();
        ApplyChoosenResultCommand = CommandBuilder.CreateAsync(ApplyChoosenResult);
        SelectedSiteId = selectedSiteFilterId;
        // The tooltip shows the selected site's description, or the global label when no site in
        // the list has that id.
        SiteFilterToken = BestmixToken.Button_SiteFilter.WithTooltipParams(_sitesForFilter.FirstOrDefault(x => x.Id == SelectedSiteId)?.DescriptionOrNoDescription ?? BestmixToken.UILabel_ProjectSiteFilterGlobal.TokenTranslatedValue);
        // A null dimension filter is stored as 0, and the tooltip lookup below then falls back to
        // the global dimension label unless a dimension in the list has id 0.
        SelectedDimensionId = selectedDimensionFilterId ?? 0;
        DimensionFilterToken = BestmixToken.Button_DimensionFilter.WithTooltipParams(_dimensionsForFilter.FirstOrDefault(x => x.Id == SelectedDimensionId)?.DescriptionOrNoDescription ?? BestmixToken.UILabel_ProjectDimensionFilterGlobal.TokenTranslatedValue);
        ReserveSpaceForBottomButtons = false;
        // Buttons are built once here; whether they show is decided later through the controller's
        // multi-site and multi-dimension flags.
        CreateFilterButtons();
    }

    #endregion

    #region Properties

    private bool HasFunctionSiteFilter => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeMultiblendFunction_SiteFilter);
    private bool HasFunctionDimensionFilter => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeMultiblendFunction_DimensionFilter);
    public ICommand ApplyChoosenResultCommand { get; set; }
    public override bool CanConfirm => HasSelectedSolution;
    public override NorrorelImage Image => BestmixImage.RecipeMultiblend;
    public NorrorelUserSettingKey DialogUserSettingKey { get; private set; }
    public override NorrorelTranslateToken DisplayToken => BestmixToken.UILabel_DialogHeaderMultiblendOptimizationResult;
    public NorrorelTranslateToken SiteFilterToken { get; set; }
    public NorrorelTranslateToken DimensionFilterToken { get; set; }
    public bool IsMultiSiteType => _solutionsController.IsMultiSiteType;
    public bool IsMultiDimensionType => _solutionsController.IsMultiDimensionType;
    public NorrorelMenuItemCollection FilterButtons { get; set; }
    public bool FilterButtonsVisibility { get; set; }
    public NorrorelFilter<RecipeMultiblendMaterialBinAllocationRow> MaterialSiteFilter { get; set; }
    public int SelectedSiteId { get; set; }
    public int SelectedDimensionId { get; set; }
    public NorrorelTypedId SelectedMaterialTypedId { get; private set; }
    public NorrorelTranslateToken SolutionDisplayToken { get; }
    public NorrorelObservableCollection<MultiblendAlternativeSolutionItem> SolutionItems { get; private set; }
    public Dictionary<int, List<int>> InternalMaterialConstraintIdsBySiteId { get; private set; }
    public bool ShowDetailScreen => HasSelectedSolution;
    public NorrorelTranslateToken DetailDisplayToken { get; private set; }
    public NorrorelGridContext<RecipeMultiblendMaterialBinAllocationRow> DetailContext { get; set; }
    public RecipeMultiblendMaterialBinAllocationRowCollection DetailRows { get; }
    public IControlUserSetting LayoutControlUserSetting { get; private set; }

    #endregion

    #region Methods

    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        // Loaded before the solutions so the layout setting is available when the rows and grid
        // are first built.
        LayoutControlUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(_layoutControlUserSettingKey);
        await InitializeSolutions();

        if (SolutionItems.IsNotNullOrEmpty())
        {
            SelectedSolutionItem = SolutionItems.First();
            // InitializeSolutions has already moved the index from -1 to 0 and built the rows for
            // solution 0, so the guard in OnSelectedSolutionChanged makes this call return without
            // rebuilding.
            await OnSelectedSolutionChanged(0);
        }

        ApplySiteFilter();
    }

    /// <summary>
    /// Rebuilds everything that depends on the filters: solution items, detail rows for the current
    /// index and dimension, and the grid context, whose allocation columns depend on the selected
    /// site.
    /// </summary>
    private async Task InitializeSolutions()
    {
        SolutionItems = await _solutionsController.GetSolutionItems(_alternativeSolutionsResult);
        // On the first load -1 becomes 0 so the first solution is shown; on later reloads after a
        // filter change the current index is kept.
        SelectedSolutionIndex = SelectedSolutionIndex == -1 ? 0 : SelectedSolutionIndex;
        // The returned map gives, per site id, the constraint ids that each become one allocation
        // column.
        InternalMaterialConstraintIdsBySiteId = await _solutionsController.BuildMaterialBinAllocationRows(DetailRows, SelectedSolutionIndex, SelectedDimensionId);
        DetailDisplayToken = BestmixToken.UILabel_BinAllocationResult.WithParams(SelectedSolutionIndex + 1);
        // If the selected site has no entry, BuildDetailContext treats a null list as zero
        // allocation columns.
        DetailContext = BuildDetailContext(InternalMaterialConstraintIdsBySiteId.GetValueForKey(SelectedSiteId));
        // DetailContext is assigned just above, so ApplySiteFilter can clear its selection.
        ApplySiteFilter();
    }

    private int _selectedSolutionIndex;
    public int SelectedSolutionIndex
    {
        get => _selectedSolutionIndex;
        // Raises changes for the derived properties too, because CanConfirm, HasSelectedSolution
        // and ShowDetailScreen are all read from this index.
        private set
        {
            if (_selectedSolutionIndex == value) return;
            _selectedSolutionIndex = value;
            OnPropertyChanged(nameof(HasSelectedSolution));
            OnPropertyChanged(nameof(CanConfirm));
            OnPropertyChanged(nameof(ShowDetailScreen));
            OnPropertyChanged(nameof(SelectedSolutionIndex));
        }
    }

    private MultiblendAlternativeSolutionItem _selectedSolutionItem;
    public MultiblendAlternativeSolutionItem SelectedSolutionItem
    {
        get => _selectedSolutionItem;
        set
        {
            if (Equals(_selectedSolutionItem, value)) return;
            _selectedSolutionItem = value;
            OnPropertyChanged(nameof(SelectedSolutionItem));
        }
    }

    public bool HasSelectedSolution => SelectedSolutionIndex != -1;

    /// <summary>
    /// Ignores -1 and a repeat of the current index. Only the rows are refilled; the column set
    /// built by the last InitializeSolutions stays, and the returned column map is not used here.
    /// </summary>
    public async Task OnSelectedSolutionChanged(int solutionIndex)
    {
        if (SelectedSolutionIndex != solutionIndex && solutionIndex != -1)
        {
            SelectedSolutionIndex = solutionIndex;
            // The header is 1-based: index 2 is shown as allocation result 3.
            DetailDisplayToken = BestmixToken.UILabel_BinAllocationResult.WithParams(SelectedSolutionIndex + 1);

            if (SelectedSolutionIndex != -1)
            {
                await _solutionsController.BuildMaterialBinAllocationRows(DetailRows, solutionIndex, SelectedDimensionId);
                ApplySiteFilter();
            }
            else
                DetailRows.Clear();
        }
    }

    private NorrorelGridContext<RecipeMultiblendMaterialBinAllocationRow> BuildDetailContext(List<int> constraintIds)
    {
        var applicationSettings = new ApplicationSettings(ClientContext);

        // The fixed-items sort handler is set before any column is added.
        var ctx = new NorrorelGridContext<RecipeMultiblendMaterialBinAllocationRow>
        {
            CustomSortHandler = new BestmixFixedItemsSortHandler(),
        };

        ctx.AddFieldImageLabel(NorrorelTranslateToken.Field_Code, x => x.Code, x => x.Image);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);
        ctx.AddFieldLabel(BestmixToken.Field_Site, x => x.MaterialSite);
        ctx.AddFieldLabel(BestmixToken.Field_Customer, x => x.MaterialCustomer);
        ctx.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.MaterialVersion);
        ctx.AddFieldNumeric(BestmixToken.Field_Consumption, x => x.VisualConsumption, numberOfDecimals: _consumptionDecimals);

        // The comparison columns need both the feature and the project template flag read in the
        // constructor.
        if (Permissions.HasFeature(BestmixFeature.UseProducts) && _showCompareWithProductionColumns)
        {
            ctx.AddFieldNumeric(BestmixToken.Field_ProductConsumption, x => x.VisualProductConsumption, numberOfDecimals: _consumptionDecimals);
            ctx.AddFieldNumeric(BestmixToken.Field_DiffProductConsumption, x => x.VisualProductConsumptionDiff, numberOfDecimals: _consumptionDecimals);
        }

        // Example: constraint ids [12, 40] give columns "Bin1_Id12" headed Allocation 1 and
        // "Bin2_Id40" headed Allocation 2.
        for (var i = 0; i < (constraintIds?.Count ?? 0); i++)
            AddBinAllocationColumn(ctx, i, constraintIds[i]);

        ctx.IsMultiSelect = false;
        // Lambdas make the grid read the current filter and rows on each evaluation, since
        // ApplySiteFilter replaces MaterialSiteFilter and the controller refills DetailRows.
        ctx.DynamicFixedFilter = () => MaterialSiteFilter;
        ctx.DynamicItems = () => DetailRows;
        ctx.SelectedItemChanged = SelectedMaterialChanged;
        ctx.EnableCustomRowColoring = true;
        ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_detailGridSettingKey);
        ctx.ShowAutoFilterRow = false;
        return ctx;
    }

    /// <summary>
    /// The column binds to BinAllocationValues[index], so each row must hold at least as many
    /// allocation values as the site has constraint ids. The column name joins the 1-based position
    /// with the constraint id.
    /// </summary>
    private void AddBinAllocationColumn(NorrorelGridContext<RecipeMultiblendMaterialBinAllocationRow> ctx, int index, int constraintId)
    {
        ctx.AddFieldVariableType(
                name: $"Bin{index + 1}_Id{constraintId}",
                headerToken: BestmixToken.Field_Allocation.WithParams(index + 1),
                fieldBindingPath: x => x.BinAllocationValues[index].Value,
                typeBindingPath: x => x.BinAllocationValues[index].DataType,
                listValuesBindingPath: null,
                numberOfDecimalsBindingPath: x => 0)
            .WithIsEditable(false)
            .WithIsSortable(false);
    }

    private async Task SelectedMaterialChanged(RecipeMultiblendMaterialBinAllocationRow row)
    {
        // A null row leaves the remembered material unchanged, so it can be selected again after
        // the rows are filtered.
        if (row != null)
            SelectedMaterialTypedId = row.MaterialTypedId;

        await Task.CompletedTask;
    }

    /// <summary>
    /// Reselects the remembered material among rows that pass the site filter, and falls back to
    /// the first such row. SingleOrDefault throws if two visible rows share the same typed id.
    /// </summary>
    private void TrackSelectedItem()
    {
        if (SelectedMaterialTypedId != null)
            DetailContext.SelectedItem = DetailRows.SingleOrDefault(x => x.HasFormulasForSiteFilter && x.MaterialTypedId == SelectedMaterialTypedId);

        if (DetailContext.SelectedItem == null)
            DetailContext.SelectedItem = DetailRows.FirstOrDefault(x => x.HasFormulasForSiteFilter);
    }


    private void CreateFilterButtons()
    {
        // Each button is added only when the user has the matching function permission.
        FilterButtons = [];

        if (HasFunctionSiteFilter)
        {
            var siteButtons = new NorrorelMenuButton(() => SiteFilterToken,
                () => BestmixImage.SiteFilter,
                null,
                () => true, 80, BestmixToken.Button_SiteFilter.Name)
            { Type = NorrorelMenuButton.ButtonType.Dropdown };
            // The site dropdown shows only while the controller reports a multi-site type.
            siteButtons.WithDynamicIsVisible(() => IsMultiSiteType);

            var siteButtonList = new NorrorelMenuButtonList(_sitesForFilter,
                null,
                null,
                CommandBuilder.CreateAsync(SiteFilterUpdated), () => true)
            { DisplayMemberPath = "DescriptionOrNoDescription" };

            siteButtons.Items.Add(siteButtonList);
            // Both lists feed one flag: it is true if either the site list or the dimension list
            // has any visible item.
            FilterButtonsVisibility = siteButtonList.Items.Any(x => x.IsVisible);
            FilterButtons.Add(siteButtons);
        }

        if (HasFunctionDimensionFilter)
        {
            var dimensionButtons = new NorrorelMenuButton(() => DimensionFilterToken,
                () => BestmixImage.DimensionFilter,
                null,
                () => true, 82, BestmixToken.Button_DimensionFilter.Name)
            { Type = NorrorelMenuButton.ButtonType.Dropdown };
            dimensionButtons.WithDynamicIsVisible(() => IsMultiDimensionType);

            var dimensionButtonList = new NorrorelMenuButtonList(_dimensionsForFilter,
                null,
                NorrorelImage.None,
                CommandBuilder.CreateAsync(DimensionFilterUpdated), () => true)
            { DisplayMemberPath = "DescriptionOrNoDescription" };

            dimensionButtons.Items.Add(dimensionButtonList);
            FilterButtonsVisibility = FilterButtonsVisibility || dimensionButtonList.Items.Any(x => x.IsVisible);
            FilterButtons.Add(dimensionButtons);
        }
    }

    private async Task SiteFilterUpdated(object arg)
    {
        var site = arg.Cast<ListSite>();
        // Choosing the already selected site does nothing.
        if (SelectedSiteId != site.Id)
        {
            SiteFilterToken = BestmixToken.Button_SiteFilter.WithTooltipParams(site.DescriptionOrNoDescription);
            SelectedSiteId = site.Id;
            // A full reload is needed because the allocation columns come from the selected site's
            // constraint ids.
            await InitializeSolutions();
            // Reselects the item at the kept index so the list selection matches the rebuilt
            // detail grid.
            SelectedSolutionItem = SolutionItems[SelectedSolutionIndex];
        }
    }

    private async Task DimensionFilterUpdated(object arg)
    {
        var dimension = arg.Cast<ListDimension>();
        if (SelectedDimensionId != dimension.Id)
        {
            DimensionFilterToken = BestmixToken.Button_DimensionFilter.WithTooltipParams(dimension.DescriptionOrNoDescription);
            SelectedDimensionId = dimension.Id;
            // The rows are rebuilt for the new dimension, since the controller builds rows using
            // SelectedDimensionId.
            await InitializeSolutions();
        }
    }

    private void ApplySiteFilter()
    {
        // The grid selection is cleared first, and the remembered material id is saved and
        // restored around the update, so any selection change the grid reports while rows are
        // re-flagged cannot replace it.
        DetailContext.SelectedItem = null;
        var selectedMaterialTypedId = SelectedMaterialTypedId;
        var filter = new NorrorelFilter<RecipeMultiblendMaterialBinAllocationRow>(x => x.HasFormulasForSiteFilter, NorrorelFilterOperator.Equals, true);

        // Example: with SelectedSiteId 3, rows with SiteId 3 get the flag true and pass the filter
        // below, while all others are hidden.
        DetailRows.ForEach(material => material.HasFormulasForSiteFilter = material.SiteId == SelectedSiteId);
        MaterialSiteFilter = filter;
        SelectedMaterialTypedId = selectedMaterialTypedId;
        TrackSelectedItem();
    }

    /// <summary>
    /// The controller is told the chosen index before the dialog closes with a positive result.
    /// </summary>
    public async Task ApplyChoosenResult()
    {
        await _solutionsController.SelectSolution(SelectedSolutionIndex);
        await CloseDialog(true);
    }

    #endregion
}
