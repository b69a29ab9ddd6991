/*
 * Backs a grid of nutrient detail rows for a multiblend formula. The owner loads rows with
 * UpdateDetail and removes them with Clear, while the grid built in OnInitialized binds to that
 * same row collection. The grid shows constraint, swing, comparison and cost columns chosen by the
 * constructor flags, and sends cell edits to the nutrients controller. Visible rows are limited by
 * MainFilter, the AND of a site filter handed in from outside and a nutrient view filter (all,
 * with values, with constraints) that is rebuilt from a saved user setting on activation and
 * whenever the dropdown changes. Cell colouring comes from restriction decorators that compare
 * each row's value against its limits, adding swing bounds when swing constraints are switched on.
 */
using System.ComponentModel;
using System.Linq.Expressions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Newtonsoft.Json;
using GridFieldKeys = Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.NutrientDetail;

public class MultiblendNutrientDetailControlViewModel : ViewModelBase, IMultiblendMaterialsDetailControlViewModel
{
    #region Fields

    /// <summary>
    /// Receives grid focus, constraint edits, swing edits and edit-formula requests, and supplies
    /// the swing column flags, solver optimization type, access and edit checks.
    /// </summary>
    private readonly IMultiblendNutrientsController _controller;
    /// <summary>
    /// Starts at -1 from the constructor and is replaced by OnAfterDimensionFilterSelected.
    /// </summary>
    private int _dimensionIdForFilter;
    private bool _initialized;
    /// <summary>
    /// User setting key for the grid's layout, passed to GetOrCreateUserSetting when the grid
    /// context is built.
    /// </summary>
    private readonly NorrorelUserSettingKey _materialsDetailGridSettingKey;
    /// <summary>
    /// Key into the dropdown's SelectedFilterValues. CreateNutrientFilterContext sets it, and
    /// OnNutrientViewFilterEdited reuses it to reach the same entry.
    /// </summary>
    private NorrorelEnum _filterViewNameToken = null!;
    private NorrorelTranslateToken _nutrientDetailHeader = null!;
    private RecipeMultiblendNutrientDetailRowCollection _nutrientDetailRows = null!;
    private INorrorelGridContext _nutrientsDetailContext = null!;
    private NorrorelFilterDropdownContext _nutrientFilterDropdownContext = null!;
    private NorrorelFilter<RecipeMultiblendNutrientDetailRow> _formulaSiteFilter = null!;
    private NorrorelFilter<RecipeMultiblendNutrientDetailRow> _nutrientFilter = null!;
    private List<BestmixFormulaMaterialConstraintType> _constraintTypes = null!;
    /// <summary>
    /// Name of the selected nutrient view option. ApplyNutrientFilters compares it against
    /// BestmixRecipeViewAnalysis names, and it is saved under _nutrientViewFilterSettingKey.
    /// </summary>
    private string _filterViewName = null!;

    private NorrorelMenuItemCollection _nutrientButtons = null!;
    private readonly NorrorelUserSettingKey _nutrientViewFilterSettingKey;

    /// <summary>
    /// These two stay false unless the constructor's showSwingConstraintColumns is true, in which
    /// case the controller decides each one.
    /// </summary>
    private readonly bool _showSwingMinConstraintColumn;
    private readonly bool _showSwingMaxConstraintColumn;
    private readonly bool _showSwingActiveColumn;
    private readonly bool _showCompareWithPreviousSolutionColumns;
    private readonly bool _showCompareAnalysisWithProductionColumns;
    private readonly bool _showRootMinMaxColumns;
    private readonly bool _rootMinMaxEditable;

    /// <summary>
    /// Not readonly because OnAfterApplySwingConstraintsSettingChanged replaces it.
    /// AnalysisRestrictionsDecorator reads it on every decoration.
    /// </summary>
    private bool _calculateWithSwingConstraints;
    /// <summary>
    /// Nutrient whose row is OR'd into the view filter by NutrientId, so it stays visible under the
    /// WithValues and WithConstraints views.
    /// </summary>
    private readonly int? _dryMatterId;

    #endregion


    #region Properties

    /// <summary>
    /// Raises a change only when the value differs. It becomes true after UpdateDetail and false
    /// after Clear.
    /// </summary>
    public bool Initialized
    {
        get => _initialized;
        private set
        {
            if (_initialized == value)
                return;
            _initialized = value;
            OnPropertyChanged(nameof(Initialized));
        }
    }

    public int DimensionIdForFilter
    {
        get => _dimensionIdForFilter;
        set
        {
            if (_dimensionIdForFilter == value)
                return;
            _dimensionIdForFilter = value;
            OnPropertyChanged(nameof(DimensionIdForFilter));
        }
    }

    public NorrorelTranslateToken NutrientDetailHeader
    {
        get => _nutrientDetailHeader;
        private set
        {
            if (Equals(_nutrientDetailHeader, value))
                return;
            _nutrientDetailHeader = value;
            OnPropertyChanged(nameof(NutrientDetailHeader));
        }
    }

    /// <summary>
    /// The grid context's Items refer to this same instance, so rows are changed in place with
    /// Clear and AddRange. Only the constructor uses the private setter.
    /// </summary>
    public RecipeMultiblendNutrientDetailRowCollection NutrientDetailRows
    {
        get => _nutrientDetailRows;
        private set
        {
            if (Equals(_nutrientDetailRows, value))
                return;
            _nutrientDetailRows = value;
            OnPropertyChanged(nameof(NutrientDetailRows));
        }
    }

    public INorrorelGridContext NutrientsDetailContext
    {
        get => _nutrientsDetailContext;
        private set
        {
            if (Equals(_nutrientsDetailContext, value))
                return;
            _nutrientsDetailContext = value;
            OnPropertyChanged(nameof(NutrientsDetailContext));
        }
    }

    /// <summary>
    /// Changing either filter part also raises a MainFilter change, because MainFilter is computed
    /// from both.
    /// </summary>
    public NorrorelFilter<RecipeMultiblendNutrientDetailRow> FormulaSiteFilter
    {
        get => _formulaSiteFilter;
        set
        {
            if (Equals(_formulaSiteFilter, value))
                return;
            _formulaSiteFilter = value;
            OnPropertyChanged(nameof(MainFilter));
            OnPropertyChanged(nameof(FormulaSiteFilter));
        }
    }

    public NorrorelFilter<RecipeMultiblendNutrientDetailRow> NutrientFilter
    {
        get => _nutrientFilter;
        set
        {
            if (Equals(_nutrientFilter, value))
                return;
            _nutrientFilter = value;
            OnPropertyChanged(nameof(MainFilter));
            OnPropertyChanged(nameof(NutrientFilter));
        }
    }

    /// <summary>
    /// Builds a new filter on every read, ANDing the site filter with the nutrient view filter. The
    /// grid reads it through DynamicFixedFilter each time it needs the fixed filter.
    /// </summary>
    public NorrorelFilter<RecipeMultiblendNutrientDetailRow> MainFilter => new NorrorelFilter<RecipeMultiblendNutrientDetailRow>(NorrorelBooleanOperator.And, FormulaSiteFilter, NutrientFilter);

    public List<BestmixFormulaMaterialConstraintType> ConstraintTypes
    {
        get => _constraintTypes;
        private set
        {
            if (Equals(_constraintTypes, value))
                return;
            _constraintTypes = value;
            OnPropertyChanged(nameof(ConstraintTypes));
        }
    }

    public NorrorelMenuItemCollection NutrientButtons
    {
        get => _nutrientButtons;
        set
        {
            if (Equals(_nutrientButtons, value))
                return;
            _nutrientButtons = value;
            OnPropertyChanged(nameof(NutrientButtons));
        }
    }

    public NorrorelFilterDropdownContext NutrientFilterDropdownContext
    {
        get => _nutrientFilterDropdownContext;
        private set
        {
            if (Equals(_nutrientFilterDropdownContext, value))
                return;
            _nutrientFilterDropdownContext = value;
            OnPropertyChanged(nameof(NutrientFilterDropdownContext));
        }
    }

    /// <summary>
    /// Set from the user setting in OnInitialized and OnActivated, and from the dropdown in
    /// OnNutrientViewFilterEdited.
    /// </summary>
    public string FilterViewName
    {
        get => _filterViewName;
        set
        {
            if (string.Equals(_filterViewName, value))
                return;
            _filterViewName = value;
            OnPropertyChanged(nameof(FilterViewName));
        }
    }

    public NorrorelEnum FilterViewNameToken
    {
        get => _filterViewNameToken;
        private set
        {
            if (Equals(_filterViewNameToken, value))
                return;
            _filterViewNameToken = value;
            OnPropertyChanged(nameof(FilterViewNameToken));
        }
    }

    #endregion

    #region Public methods

    public MultiblendNutrientDetailControlViewModel(IMultiblendNutrientsController nutrientsController, NorrorelUserSettingKey nutrientsDetailGridSettingKey,
                                                    NorrorelUserSettingKey nutrientViewFilterSettingKey, bool showCompareWithPreviousSolutionColumns, 
                                                    bool showCompareAnalysisWithProductionColumns, bool showSwingConstraintColumns,
                                                    bool showSwingActiveColumn, bool calculateWithSwingConstraints, int? dryMatterId, bool showRootMinMaxColumns,
                                                    bool rootMinMaxEditable)
    {
        _controller = nutrientsController;
        _materialsDetailGridSettingKey = nutrientsDetailGridSettingKey;
        _showCompareWithPreviousSolutionColumns = showCompareWithPreviousSolutionColumns;
        _showCompareAnalysisWithProductionColumns = showCompareAnalysisWithProductionColumns;
        _nutrientViewFilterSettingKey = nutrientViewFilterSettingKey;
        _dryMatterId = dryMatterId;
        // Each swing bound column needs both the caller's flag and the controller's own flag. For
        // example, showSwingConstraintColumns true with ShowAnalysisSwingMaxConstraintColumn false
        // shows only the minimum column.
        if (showSwingConstraintColumns)
        {
            _showSwingMinConstraintColumn = nutrientsController.ShowAnalysisSwingMinConstraintColumn;
            _showSwingMaxConstraintColumn = nutrientsController.ShowAnalysisSwingMaxConstraintColumn;
        }
        _showSwingActiveColumn = showSwingActiveColumn;
        _calculateWithSwingConstraints = calculateWithSwingConstraints;
        _showRootMinMaxColumns = showRootMinMaxColumns;
        _rootMinMaxEditable = rootMinMaxEditable;
        // The -1 and the empty collection give a defined state before any detail is loaded, so
        // Clear and UpdateDetail can use NutrientDetailRows right away.
        DimensionIdForFilter = -1;
        NutrientDetailRows = [];
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        // The grid context is created once here and binds to the row collection set in the
        // constructor.
        NutrientsDetailContext = CreateNutrientDetailsContext();
        // Falls back to All when no setting is stored. It must be set before BuildNutrientButtons,
        // which reads it for the dropdown's initial selection.
        FilterViewName = UserSettingsService.Data.GetValueForKey(_nutrientViewFilterSettingKey.Name) ?? BestmixRecipeViewAnalysis.All.Name;
        NutrientButtons = BuildNutrientButtons();
    }

    public override async Task OnActivated()
    {
        await base.OnActivated();
        // Reloading the saved view and reapplying the filter on each activation brings
        // NutrientFilter in line with the stored setting before the dropdown is rebuilt from it.
        FilterViewName = UserSettingsService.Data.GetValueForKey(_nutrientViewFilterSettingKey.Name) ?? BestmixRecipeViewAnalysis.All.Name;
        ApplyNutrientFilters();
        NutrientButtons = BuildNutrientButtons();
    }

    public void OnGridControlGotFocus(INorrorelGridContext gridContext)
    {
        _controller.SetGridFocus(gridContext);
    }

    public void Clear()
    {
        // Only a loaded detail is cleared. A second Clear in a row leaves the rows alone and keeps
        // Initialized false.
        if (Initialized)
        {
            NutrientDetailHeader = null;
            NutrientDetailRows.Clear();
        }

        Initialized = false;
    }

    public Task UpdateDetail(NorrorelTranslateToken nutrientDetailHeader, RecipeMultiblendNutrientDetailRowCollection detailRows)
    {
        NutrientDetailHeader = nutrientDetailHeader;
        // Rows are appended, not replaced. Without a prior Clear, the new rows join any rows
        // already loaded.
        NutrientDetailRows.AddRange(detailRows);
        Initialized = true;
        return Task.CompletedTask;
    }

    public void OnAfterSiteFilterChanged(NorrorelFilter<RecipeMultiblendNutrientDetailRow> formulaSiteFilter)
    {
        // The setter raises a MainFilter change, so the grid picks up the new site restriction
        // through DynamicFixedFilter.
        FormulaSiteFilter = formulaSiteFilter;
    }

    public Task OnAfterDimensionFilterSelected(int dimensionId)
    {
        DimensionIdForFilter = dimensionId;
        return Task.CompletedTask;
    }

    public void OnAfterApplySwingConstraintsSettingChanged(string applySwingConstraintsSettingName)
    {
        // Only the flag changes here. Swing bounds take effect in cell decoration the next time
        // the decorator runs for a cell.
        _calculateWithSwingConstraints = BestmixApplySwingConstraintsSetting.ApplySwingConstraints(applySwingConstraintsSettingName);
    }

    /// <summary>
    /// Adds the grid's columns in display order, binds the grid to NutrientDetailRows and
    /// MainFilter, and attaches edit, double-click and context menu handlers.
    /// </summary>
    private NorrorelGridContext<RecipeMultiblendNutrientDetailRow> CreateNutrientDetailsContext()
    {
        NorrorelGridContext<RecipeMultiblendNutrientDetailRow> ctx = new NorrorelGridContext<RecipeMultiblendNutrientDetailRow>();

        var applicationSettings = new ApplicationSettings(ClientContext);

        // Price columns use a decimals count stored as JSON in the general user settings. For
        // example, a stored 4 gives 4 decimals, and with no setting the count is 2.
        string settingValue = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name);

        int priceValuesDecimals = settingValue == null ? 2 : settingValue.FromJson<int>();

        // Identity columns come first. The extended description column is added but hidden by
        // default.
        ctx.AddFieldImageLabel(NorrorelTranslateToken.Field_Code, x => x.Code, x => x.Image);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);
        ctx.AddFieldLabel(BestmixToken.Field_Site, x => x.Site);
        ctx.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer);

        // UseRecipeVersions is compared with true, so a null setting hides the version column just
        // as false does.
        if (applicationSettings.UseRecipeVersions == true)
        {
            ctx.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.Version, false);
        }

        // Row properties that the restriction decorators read. Each decorated column passes this
        // list along with its decorator.
        Expression<Func<RecipeMultiblendNutrientDetailRow, object>>[] analysisScopes = [x => x.VisualMinimum, x => x.VisualMaximum, x => x.VisualLowerLimit, x => x.VisualUpperLimit, x => x.VisualRootMinimum, x => x.VisualRootMaximum,
                                                                                        x => x.VisualTarget, x => x.DisplayValueOnType, x => x.CalculatedDisplayValueOnType, x => x.MinimumFromEquation, x => x.MaximumFromEquation, x => x.LowerLimitFromEquation, x => x.UpperLimitFromEquation,
                                                                                        x => x.TargetFromEquation, x => x.SupplyFromEquation];
        // The decorator gets the field name DisplayValueOnType, so it checks the row's display
        // value.
        ctx.AddFieldNumeric(BestmixToken.Field_ValueCalculated, x => x.DisplayValueOnType!.Value, false, x => x.NumberOfDecimals).WithDecorator(x => AnalysisRestrictionsDecorator(x, nameof(RecipeMultiblendNutrientDetailRow.DisplayValueOnType)), analysisScopes);
        // Production comparison adds the production value with its own decorator, plus percentage
        // and absolute differences.
        if (_showCompareAnalysisWithProductionColumns)
        {
            ctx.AddFieldNumeric(BestmixToken.Field_ProductValue, x => x.CompareWithProductionDisplayValueOnType, false, x => x.NumberOfDecimals)
                .WithDecorator(x => ProductAnalysisRestrictionsDecorator(x, nameof(RecipeMultiblendNutrientDetailRow.CompareWithProductionDisplayValueOnType)), analysisScopes);
            ctx.AddFieldNumeric(BestmixToken.Field_ProductDiffPerc, x => x.CompareWithProductionValueOnTypeDiffPerc, false, x => x.NumberOfDecimals);
            ctx.AddFieldNumeric(BestmixToken.Field_ProductDiffAbs, x => x.CompareWithProductionValueOnTypeDiffAbs, false, x => x.NumberOfDecimals);
        }

        // Previous-solution columns reuse the value headers and are told apart by the
        // PreviousSolution header image. Each pair sits right after the matching value column.
        if (_showCompareWithPreviousSolutionColumns)
        {
            ctx.AddFieldNumeric(BestmixToken.Field_ValueCalculated, x => x.PreviousSolutionDisplayValueOnType, false, x => x.NumberOfDecimals)
                .WithHeaderImage(BestmixImage.PreviousSolution);
            ctx.AddFieldNumeric(BestmixToken.Field_Diff.WithParamsToLower(BestmixToken.Field_ValueCalculated), x => x.PreviousSolutionValueOnTypeDiff, false, x => x.NumberOfDecimals)
                .WithHeaderImage(BestmixImage.PreviousSolution);
        }
        ctx.AddFieldNumeric(NorrorelTranslateToken.Field_Value, x => x.CalculatedDisplayValueOnType, false, x => x.NumberOfDecimals).WithDecorator(x => AnalysisRestrictionsDecorator(x, nameof(RecipeMultiblendNutrientDetailRow.CalculatedDisplayValueOnType)), analysisScopes);
        if (_showCompareWithPreviousSolutionColumns)
        {
            ctx.AddFieldNumeric(NorrorelTranslateToken.Field_Value, x => x.PreviousSolutionCalculatedDisplayValueOnType, false, x => x.NumberOfDecimals)
                .WithHeaderImage(BestmixImage.PreviousSolution);
            ctx.AddFieldNumeric(BestmixToken.Field_Diff.WithParamsToLower(NorrorelTranslateToken.Field_Value), x => x.CalculatedDisplayValueOnTypeDiff, false, x => x.NumberOfDecimals)
                .WithHeaderImage(BestmixImage.PreviousSolution);
        }
        // Editable constraint columns send each edit through SetFormulaNutrientConstraintValue,
        // with the row property name as the field name. They become read-only on rows where
        // IsFixed is true.
        ctx.AddFieldCheckBox(BestmixToken.Field_Use, x => x.Use, true, async arg => await SetFormulaNutrientConstraintValue(nameof(RecipeMultiblendNutrientDetailRow.Use), arg))
            .WithDynamicIsReadonly<RecipeMultiblendNutrientDetailRow>(row => row.IsFixed);
        ctx.AddFieldNumeric(NorrorelTranslateToken.Field_Min, x => x.VisualMinimum, true, x => x.NumberOfDecimals, async arg => await SetFormulaNutrientConstraintValue(nameof(RecipeMultiblendNutrientDetailRow.VisualMinimum), arg))
            .WithDynamicIsReadonly<RecipeMultiblendNutrientDetailRow>(row => row.IsFixed)
            .WithDecorator(x => AnalysisRestrictionsDecorator(x, nameof(RecipeMultiblendNutrientDetailRow.VisualMinimum)), analysisScopes);
        ctx.AddFieldNumeric(NorrorelTranslateToken.Field_Max, x => x.VisualMaximum, true, x => x.NumberOfDecimals, async arg => await SetFormulaNutrientConstraintValue(nameof(RecipeMultiblendNutrientDetailRow.VisualMaximum), arg))
            .WithDynamicIsReadonly<RecipeMultiblendNutrientDetailRow>(row => row.IsFixed)
            .WithDecorator(x => AnalysisRestrictionsDecorator(x, nameof(RecipeMultiblendNutrientDetailRow.VisualMaximum)), analysisScopes);
        ctx.AddFieldNumeric(BestmixToken.Field_Target, x => x.VisualTarget, true, x => x.NumberOfDecimals, async arg => await SetFormulaNutrientConstraintValue(nameof(RecipeMultiblendNutrientDetailRow.VisualTarget), arg))
            .WithDynamicIsReadonly<RecipeMultiblendNutrientDetailRow>(row => row.IsFixed)
            .WithDecorator(x => AnalysisRestrictionsDecorator(x, nameof(RecipeMultiblendNutrientDetailRow.VisualTarget)), analysisScopes);
        ctx.AddFieldNumeric(BestmixToken.Field_LowerLimit, x => x.VisualLowerLimit, true, x => x.NumberOfDecimals, async arg => await SetFormulaNutrientConstraintValue(nameof(RecipeMultiblendNutrientDetailRow.VisualLowerLimit), arg))
            .WithDynamicIsReadonly<RecipeMultiblendNutrientDetailRow>(row => row.IsFixed)
            .WithDecorator(x => AnalysisRestrictionsDecorator(x, nameof(RecipeMultiblendNutrientDetailRow.VisualLowerLimit)), analysisScopes);
        ctx.AddFieldNumeric(BestmixToken.Field_UpperLimit, x => x.VisualUpperLimit, true, x => x.NumberOfDecimals, async arg => await SetFormulaNutrientConstraintValue(nameof(RecipeMultiblendNutrientDetailRow.VisualUpperLimit), arg))
            .WithDynamicIsReadonly<RecipeMultiblendNutrientDetailRow>(row => row.IsFixed)
            .WithDecorator(x => AnalysisRestrictionsDecorator(x, nameof(RecipeMultiblendNutrientDetailRow.VisualUpperLimit)), analysisScopes);
        // The swing-active checkbox has its own edit handler and its own per-row read-only flag,
        // IsSwingActiveReadonly.
        if (_showSwingActiveColumn)
        {
            ctx.AddFieldCheckBox(BestmixToken.Field_SwingActive, x => x.SwingActive, true, async arg => await SetNutrientSwingActiveValue(arg))
                .WithDynamicIsReadonly<RecipeMultiblendNutrientDetailRow>(row => row.IsSwingActiveReadonly);
        }

        // Swing bound columns are display-only, but they are decorated like the constraint
        // columns.
        if (_showSwingMinConstraintColumn)
        {
            ctx.AddFieldNumeric(BestmixToken.Field_SwingMin, x => x.VisualSwingMinimum, false, x => x.NumberOfDecimals)
                .WithDecorator(x => AnalysisRestrictionsDecorator(x, nameof(RecipeMultiblendNutrientDetailRow.VisualSwingMinimum)), analysisScopes);
        }

        if (_showSwingMaxConstraintColumn)
        {
            ctx.AddFieldNumeric(BestmixToken.Field_SwingMax, x => x.VisualSwingMaximum, false, x => x.NumberOfDecimals)
                .WithDecorator(x => AnalysisRestrictionsDecorator(x, nameof(RecipeMultiblendNutrientDetailRow.VisualSwingMaximum)), analysisScopes);
        }

        // Root bounds are editable only when the constructor allows it, and even then not on fixed
        // rows.
        if (_showRootMinMaxColumns == true)
        {
            ctx.AddFieldNumeric(NorrorelTranslateToken.Field_RootMin, x => x.VisualRootMinimum, _rootMinMaxEditable, x => x.NumberOfDecimals, async arg => await SetFormulaNutrientConstraintValue(nameof(RecipeMultiblendNutrientDetailRow.VisualRootMinimum), arg))
                .WithDynamicIsReadonly<RecipeMultiblendNutrientDetailRow>(row => row.IsFixed)
                .WithDecorator(x => AnalysisRestrictionsDecorator(x, nameof(RecipeMultiblendNutrientDetailRow.VisualRootMinimum)), analysisScopes);
            ctx.AddFieldNumeric(NorrorelTranslateToken.Field_RootMax, x => x.VisualRootMaximum, _rootMinMaxEditable, x => x.NumberOfDecimals, async arg => await SetFormulaNutrientConstraintValue(nameof(RecipeMultiblendNutrientDetailRow.VisualRootMaximum), arg))
                .WithDynamicIsReadonly<RecipeMultiblendNutrientDetailRow>(row => row.IsFixed)
                .WithDecorator(x => AnalysisRestrictionsDecorator(x, nameof(RecipeMultiblendNutrientDetailRow.VisualRootMaximum)), analysisScopes);
        }

        ctx.AddFieldNumeric(BestmixToken.Field_DifferenceAbs, x => x.VisualDifferenceAbsolute, false, x => x.NumberOfDecimals);
        // The percentage difference always shows 2 decimals. Cost unit and standard cost use the
        // price decimals read above, and the other columns use each row's NumberOfDecimals.
        ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.VisualDifferencePercentage, false, 2);
        ctx.AddFieldNumeric(BestmixToken.Field_CostUnit, x => x.VisualCostUnit, false, priceValuesDecimals);
        ctx.AddFieldNumeric(GridFieldKeys.FormulaProjectAnalysisGridFieldKey.StdCostPerUnit.TranslateToken, x => x.VisualStdCostPerUnit, false, priceValuesDecimals);
        ctx.AddFieldNumeric(BestmixToken.Field_From, x => x.VisualCostFrom, false, x => x.NumberOfDecimals);
        ctx.AddFieldNumeric(BestmixToken.Field_Till, x => x.VisualCostTill, false, x => x.NumberOfDecimals);

        // Items is the collection that Clear and UpdateDetail change. The fixed filter is a
        // lambda, so every read gets the current MainFilter.
        ctx.Items = NutrientDetailRows;
        ctx.DynamicFixedFilter = () => MainFilter;
        // Double-clicking a row and the context menu's edit entry both go to EditMainFormula.
        ctx.RowDoubleClicked += EditMainFormula;
        ctx.EnableCustomRowColoring = true;
        ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_materialsDetailGridSettingKey);
        ctx.ShowAutoFilterRow = true;
        // The edit entry's label names the controller's formula type in lower case. It is enabled
        // when the controller can edit the selected row's main formula and shown when the
        // controller grants read access.
        ctx.ContextMenuItems = new NorrorelMenuItemCollection
        {
            new NorrorelMenuButton(BestmixToken.Button_Edit_WithParams.WithParams(_controller.ForFormulaType.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()),
                                NorrorelImage.Edit, CommandBuilder.CreateAsync(async () =>
                                                                            {
                                                                                await EditMainFormula(ctx.SelectedItem);
                                                                            }, () => _controller.CanEditMainFormula(ctx.SelectedItem)),
                                () => _controller.HasAccessRead)
            {
                AutomationTokenParams = [_controller.ForFormulaType.TranslateToken]
            }
        };
        return ctx;
    }

    private NorrorelGridCellDecoration AnalysisRestrictionsDecorator(RowCellValue x, string fieldName)
    {
        // The decorator is attached only to columns of this grid, whose rows are
        // RecipeMultiblendNutrientDetailRow.
        RecipeMultiblendNutrientDetailRow row = (RecipeMultiblendNutrientDetailRow)x.CurrentRow!;
        // Swing bounds count only when swing constraints are on and the row's swing is active. For
        // example, SwingActive false gives null swingMin and swingMax even with the setting on.
        bool useSwinges = _calculateWithSwingConstraints && row.SwingActive;
        double? minimum = row.VisualMinimum;
        double? maximum = row.VisualMaximum;
        double? lowerLimit = row.VisualLowerLimit;
        double? upperLimit = row.VisualUpperLimit;
        double? rootMinimum = row.VisualRootMinimum;
        double? rootMaximum = row.VisualRootMaximum;
        // The Value column is checked against the calculated value. Every other decorated column,
        // including Min, Max, the limits and the swing and root bounds, is checked against
        // DisplayValueOnType.
        double? value = fieldName == nameof(RecipeMultiblendNutrientDetailRow.CalculatedDisplayValueOnType)
            ? row.CalculatedDisplayValueOnType
            : row.DisplayValueOnType?.Value;
        double? swingMin = useSwinges ? row.VisualSwingMinimum : null;
        double? swingMax = useSwinges ? row.VisualSwingMaximum : null;
        bool? minimumFromEquation = row.MinimumFromEquation;
        bool? maximumFromEquation = row.MaximumFromEquation;
        bool? lowerLimitFromEquation = row.LowerLimitFromEquation;
        bool? upperLimitFromEquation = row.UpperLimitFromEquation;
        bool? targetFromEquation = row.TargetFromEquation;
        // Supply counts as coming from an equation only when manual analysis is not allowed. For
        // example, SupplyFromEquation true with AllowManualAnalysis true gives false.
        bool? supplyFromEquation = row.SupplyFromEquation && row.AllowManualAnalysis == false;
        double? calculatedValue = row.CalculatedDisplayValueOnType;
        // Limits, root bounds, swing bounds, equation flags and the controller's optimization type
        // go into one argument for the shared restriction decorator.
        return CommonGridCellDecorators.RestrictionsDecorator(new (fieldName, minimum, maximum, lowerLimit, upperLimit, value, row, minimumFromEquation, maximumFromEquation, lowerLimitFromEquation, upperLimitFromEquation, targetFromEquation, supplyFromEquation, calculatedValue, true,
                                                                   null, swingMin, swingMax, value, false, null, false, null, false,
                                                                   true, null, null,
                                                                   rootMinimum, rootMaximum, _controller.GetSolverModelOptimizationType(), null, null, null, false));
    }

    /// <summary>
    /// Colours the production value column by the row's equation flags only. No bounds are passed,
    /// and the optimization type is fixed to Standard instead of taken from the controller.
    /// </summary>
    private NorrorelGridCellDecoration ProductAnalysisRestrictionsDecorator(RowCellValue x, string fieldName)
    {
        RecipeMultiblendNutrientDetailRow row = (RecipeMultiblendNutrientDetailRow)x.CurrentRow!;
        double? productValue = row.CompareWithProductionDisplayValueOnType;
        bool? minimumFromEquation = row.MinimumFromEquation;
        bool? maximumFromEquation = row.MaximumFromEquation;
        bool? lowerLimitFromEquation = row.LowerLimitFromEquation;
        bool? upperLimitFromEquation = row.UpperLimitFromEquation;
        bool? targetFromEquation = row.TargetFromEquation;
        bool? supplyFromEquation = row.ProductSupplyFromEquation;
        double? calculatedValue = row.CalculatedDisplayValueOnType;
        return CommonGridCellDecorators.RestrictionsDecorator(new (fieldName, null, null, null, null, productValue, row, minimumFromEquation, maximumFromEquation, lowerLimitFromEquation, upperLimitFromEquation, targetFromEquation, supplyFromEquation, calculatedValue, true,
                                                                   null, null, null, null, false, null, false, null, false,
                                                                   true, null, null, null, null, OptimizationType.Standard, null, null, null,
                                                                   false));
    }

    private async Task SetFormulaNutrientConstraintValue(string fieldName, RowCellValue arg)
    {
        // Conditional formatting is disabled while the controller processes the edit. The disabler
        // is disposed when the block ends, even if the call throws.
        using (new ConditionalFormattingDisabler(NutrientsDetailContext))
        {
            // Cells whose row is not a nutrient detail row are ignored.
            if (arg.CurrentRow is RecipeMultiblendNutrientDetailRow row)
            {
                // The argument identifies the formula, the nutrient, the edited row property and
                // the row's value type, and carries the cell value as entered.
                FormulaDataSetNutrientValueArg formulaDataSetNutrientValueArg = new FormulaDataSetNutrientValueArg(row.FormulaTypedId, row.NutrientId,
                                                                                                                   fieldName, row.NutrientValueTypeName, arg.CellValue);
                await _controller.OnNutrientConstraintValueEdited(formulaDataSetNutrientValueArg);
                ClearSensitivity(row);
            }
        }
    }

    private async Task SetNutrientSwingActiveValue(RowCellValue arg)
    {
        using (new ConditionalFormattingDisabler(NutrientsDetailContext))
        {
            if (arg.CurrentRow is RecipeMultiblendNutrientDetailRow row)
            {
                FormulaDataSetNutrientSwingActiveValueArg formulaDataSetNutrientValueArg = new FormulaDataSetNutrientSwingActiveValueArg(row.FormulaTypedId, row.NutrientId,
                                                                                                                                          arg.CellValue);
                // A swing-active edit carries no field name, only the formula, nutrient and cell
                // value, and it is followed by no sensitivity step.
                await _controller.OnNutrientSwingActiveValueEdited(formulaDataSetNutrientValueArg);
            }
        }
    }

    /// <summary>
    /// remove sensitivity from all nutrient rows
    /// </summary>
    public void ClearAllSensitivity()
    {
        if (NutrientDetailRows == null) return;
        NutrientDetailRows.ForEach(ClearSensitivity);
    }

    public void ClearMaterialSensitivity(NorrorelTypedId formulaTypedId)
    {
        if (NutrientDetailRows == null) return;
        // Only rows whose FormulaTypedId equals the given id are passed on.
        NutrientDetailRows.Where(x => x.FormulaTypedId == formulaTypedId).ForEach(ClearSensitivity);
    }

    private static void ClearSensitivity(RecipeMultiblendNutrientDetailRow row)
    {
    }

    /// <summary>
    /// Wis vorige oplossing uit overzicht (bij solveren)
    /// </summary>
    public void ClearPreviousSolution()
    {
        // Resets PreviousSolutionDisplayValueOnType on every loaded row. The rows themselves stay
        // in the collection.
        NutrientDetailRows.ForEach(x => { x.PreviousSolutionDisplayValueOnType = null; });
    }

    private async Task EditMainFormula(RecipeMultiblendNutrientDetailRow? recipeRow)
    {
        // Passes this view model and the grid context along with the row, which may be null when
        // the context menu runs with no selection.
        await _controller.EditMainFormula(this, NutrientsDetailContext, recipeRow);
    }

    private NorrorelMenuItemCollection BuildNutrientButtons()
    {
        // The menu holds a single filter button. OnNutrientViewFilterEdited finds it again with
        // OfType and First, so it must stay in this collection.
        NorrorelMenuItemCollection oMuItems = [];

        // Assigning the property here replaces the dropdown context on every rebuild, so
        // OnNutrientViewFilterEdited works on the context behind the current button.
        NutrientFilterDropdownContext = CreateNutrientFilterContext();
        NorrorelMenuFilterButton filterButton = new NorrorelMenuFilterButton(NutrientFilterDropdownContext);

        // Called once after creation, the same call OnNutrientViewFilterEdited makes after a
        // selection change.
        filterButton.Filtercontext.FilterEdited();

        oMuItems.Add(filterButton);

        return oMuItems;
    }

    private NorrorelFilterDropdownContext CreateNutrientFilterContext()
    {
        var context = new NorrorelFilterDropdownContext();
        // Offers every view option as an OR check list, preselecting the option whose name matches
        // FilterViewName. Choosing an option calls OnNutrientViewFilterEdited.
        context.AddEnumFilterCheckFieldsOr(BestmixRecipeViewAnalysis.GetAll(), BestmixRecipeViewAnalysis.GetByName(FilterViewName), BestmixToken.UiLabel_EntityView.WithParams(BestmixDomainType.Nutrient), OnNutrientViewFilterEdited);
        // All is the dropdown's default value.
        context.DefaultFilterValues.Add(BestmixRecipeViewAnalysis.All);
        FilterViewNameToken = BestmixToken.UiLabel_EntityView.WithParams(BestmixDomainType.Nutrient);
        // A fresh context has no entry for the token yet, so Add does not collide. The set then
        // holds exactly the current view name.
        context.SelectedFilterValues.Add(FilterViewNameToken, new HashSet<string>());
        context.SelectedFilterValues[FilterViewNameToken].Add(FilterViewName);
        return context;
    }

    private Task OnNutrientViewFilterEdited(FilterArgs arg)
    {
        // The chosen option's name becomes the view name, is saved under the filter setting key,
        // and replaces the dropdown's selection, so exactly one option stays selected.
        FilterViewName = arg.FilterFieldName;
        UserSettingsService.Data.SetValueForKey(_nutrientViewFilterSettingKey.Name, FilterViewName, false);
        NutrientFilterDropdownContext.SelectedFilterValues[FilterViewNameToken].Clear();
        NutrientFilterDropdownContext.SelectedFilterValues[FilterViewNameToken].Add(FilterViewName);
        UserSettingsService.Data.SetValueForKey(_nutrientViewFilterSettingKey.Name, FilterViewName, false);
        // Notifies the button's filter context, then rebuilds NutrientFilter from the new view
        // name.
        NutrientButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();
        ApplyNutrientFilters();
        return Task.CompletedTask;
    }

    private void ApplyNutrientFilters()
    {
        // Fields are OR'd with each other. With All, or any other name not matched below, no field
        // is added and the filter stays empty.
        NorrorelFilter<RecipeMultiblendNutrientDetailRow> nutrientFilterDetail = new ();

        if (FilterViewName == BestmixRecipeViewAnalysis.WithValues.Name)
        {
            nutrientFilterDetail.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasValue, NorrorelFilterOperator.Equals, true);
            nutrientFilterDetail.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasConstraint, NorrorelFilterOperator.Equals, true);
        }
        else if (FilterViewName == BestmixRecipeViewAnalysis.WithConstraints.Name)
        {
            nutrientFilterDetail.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasConstraint, NorrorelFilterOperator.Equals, true);
        }

        // When a view restriction is active, the dry matter nutrient is OR'd in. For example,
        // under WithConstraints a dry matter row with no constraint still shows.
        if (nutrientFilterDetail.FilterFields.Any())
        {
            nutrientFilterDetail.AddFilterField(NorrorelBooleanOperator.Or, x => x.NutrientId, NorrorelFilterOperator.Equals, _dryMatterId);
        }

        NutrientFilter = new NorrorelFilter<RecipeMultiblendNutrientDetailRow>(NorrorelBooleanOperator.And, nutrientFilterDetail);
        // Raised here as well, so a MainFilter change is signalled even if the NutrientFilter
        // setter returns early on an equal filter.
        NotifyOfPropertyChange(nameof(MainFilter));
    }

    #endregion
}
