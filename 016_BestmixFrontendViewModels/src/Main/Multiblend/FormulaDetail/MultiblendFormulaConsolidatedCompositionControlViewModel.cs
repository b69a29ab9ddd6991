/*
 * Backs a grid of consolidated material composition rows for a multiblend formula, with editable
 * constraint cells and a material-view filter. The constructor captures column flags, setting keys
 * and decimal precisions. OnInitialized builds the grid context, the filter button and the first
 * fixed filter. InitializeConsolidatedComposition later supplies the formula and its rows,
 * rebuilding the translated-enum helper and header tokens when the formula's display type changes.
 * Constraint value and type edits are not written into the rows here; they are packed into
 * arguments and sent to the controller, while the grid reads rows, filter and header tokens
 * through lambdas so replacing them needs no rebuild.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Dialog;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.Replace;
using Bestmix.Domain.Enums;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.FormulaDetail;

public class MultiblendFormulaConsolidatedCompositionControlViewModel : ViewModelBase, IMultiblendFormulaConsolidatedCompositionControlViewModel
{
    /// <summary>
    /// Receives grid focus changes and every constraint value or constraint type edit made in this
    /// grid, and supplies the solver model's optimization type used by the cell decorator.
    /// </summary>
    private readonly IMultiblendFormulaDetailController _controller;

    /// <summary>
    /// Key under which the grid's per-user layout is fetched or created when the grid context is
    /// built.
    /// </summary>
    private readonly NorrorelUserSettingKey _consolidatedCompositionGridSettingKey;
    /// <summary>
    /// Key for the selected material view: read in OnInitialized and written whenever the view
    /// changes in the filter dropdown.
    /// </summary>
    private readonly NorrorelUserSettingKey _materialsFilterSettingKey;
    private readonly List<NorrorelGridTemplateSetting> _consolidatedCompositionGridTemplateSettings;

    /// <summary>
    /// These four flags are read only while building the grid context, so they fix which columns
    /// exist for the lifetime of this instance.
    /// </summary>
    private readonly bool _showCompareWithProductionColumns;
    private readonly bool _showCompareWithPreviousSolutionColumns;
    private readonly bool _showRootMinMaxColumns;
    private readonly bool _rootMinMaxEditable;

    /// <summary>
    /// Used here only to read the unit system for _unitDescription.
    /// </summary>
    private readonly WorkingDataSet _wds;

    /// <summary>
    /// Header tokens and field keys for the absolute weight column and its two previous-solution
    /// counterparts; each token gets _unitDescription as its parameter.
    /// </summary>
    private readonly NorrorelTranslateToken _weightToken;
    private readonly NorrorelTranslateToken _previousSolutionWeightToken;
    private readonly NorrorelTranslateToken _weightTokenForPreviousSolutionDiff;
    private readonly FormulaProjectCompositionGridFieldKey _weightGridFieldKey;
    private readonly FormulaProjectCompositionGridFieldKey _weightGridFieldKeyForPreviousSolution;
    private readonly FormulaProjectCompositionGridFieldKey _weightGridFieldKeyForPreviousSolutionDiff;

    /// <summary>
    /// Falls back to an empty string when the unit system or its composition unit is null.
    /// </summary>
    private readonly string _unitDescription;
    /// <summary>
    /// Both precisions default to 4 when the user setting is missing.
    /// </summary>
    private readonly int _compositionDecimals;
    private readonly int _comsumptionDecimals;

    public MultiblendFormulaConsolidatedCompositionControlViewModel(IMultiblendFormulaDetailController controller,
        NorrorelUserSettingKey consolidatedCompositionGridSettingKey,
        NorrorelUserSettingKey materialsFilterSettingKey,
        List<NorrorelGridTemplateSetting> consolidatedCompositionGridTemplateSettings,
        bool showCompareWithProductionColumns, bool showCompareWithPreviousSolutionColumns,
        bool showRootMinMaxColumns, bool rootMinMaxEditable)
    {
        _controller = controller;

        _materialsFilterSettingKey = materialsFilterSettingKey;

        _consolidatedCompositionGridSettingKey = consolidatedCompositionGridSettingKey;
        _consolidatedCompositionGridTemplateSettings = consolidatedCompositionGridTemplateSettings;

        _showCompareWithProductionColumns = showCompareWithProductionColumns;
        _showCompareWithPreviousSolutionColumns = showCompareWithPreviousSolutionColumns;
        _showRootMinMaxColumns = showRootMinMaxColumns;
        _rootMinMaxEditable = rootMinMaxEditable;

        _wds = new WorkingDataSet(ClientContext);

        _weightToken = BestmixToken.Field_IngoingWeight_Unit;
        _previousSolutionWeightToken = BestmixToken.Field_IW_Unit; // The short IW version
        _weightTokenForPreviousSolutionDiff = BestmixToken.Field_Diff_IngoingWeight_Unit;
        _weightGridFieldKey = FormulaProjectCompositionGridFieldKey.IngoingWeightUnitAbs;
        _weightGridFieldKeyForPreviousSolution = FormulaProjectCompositionGridFieldKey.PreviousSolutionIngoingWeight;
        _weightGridFieldKeyForPreviousSolutionDiff = FormulaProjectCompositionGridFieldKey.PreviousSolutionDiffIngoingWeight;

        _unitDescription = _wds.UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty;

        // Do not use DefaultCompositionDataDecimals here, only 4 and 5 are supported
        _compositionDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name)?.FromJson<int>()
                               ?? 4;

        // Read the same way as the composition decimals, but from the multiblend consumption key.
        _comsumptionDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipeMultiblend_ConsumptionDecimals.Name)?.FromJson<int>()
                               ?? 4;
    }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_ConsolidatedComposition;

    private bool _initialized;
    /// <summary>
    /// Becomes true only when InitializeConsolidatedComposition has supplied rows; Clear resets it.
    /// Clear, ClearPreviousSolution and the filter handler check it before touching
    /// ConsolidatedComposition, which is null until then.
    /// </summary>
    public bool Initialized
    {
        get => _initialized;
        private set
        {
            // Raises a change notification only when the value actually changes; the other
            // properties below follow the same pattern.
            if (_initialized == value) return;

            _initialized = value;
            OnPropertyChanged(nameof(Initialized));
        }
    }

    private FormulaData? _formula;
    /// <summary>
    /// Compared by reference in InitializeConsolidatedComposition to decide whether
    /// recipe-dependent state must be rebuilt.
    /// </summary>
    public FormulaData? Formula
    {
        get => _formula;
        private set
        {
            if (Equals(_formula, value)) return;

            _formula = value;
            OnPropertyChanged(nameof(Formula));
        }
    }

    private string? _compositionDisplayTypeName;

    /// <summary>
    /// Cached copy of the formula's display type name, so tokens and the translated-enum helper are
    /// rebuilt only when it differs.
    /// </summary>
    public string? CompositionDisplayTypeName
    {
        get => _compositionDisplayTypeName;
        private set
        {
            if (string.Equals(_compositionDisplayTypeName, value, StringComparison.Ordinal)) return;

            _compositionDisplayTypeName = value;
            OnPropertyChanged(nameof(CompositionDisplayTypeName));
        }
    }

    private NorrorelTranslateToken? _fieldPercOrBatchToken;

    /// <summary>
    /// Header token for the percentage/batch columns; the grid fetches it through DynamicToken, so
    /// a new value shows without rebuilding columns.
    /// </summary>
    public NorrorelTranslateToken? FieldPercOrBatchToken
    {
        get => _fieldPercOrBatchToken;
        private set
        {
            if (Equals(_fieldPercOrBatchToken, value)) return;

            _fieldPercOrBatchToken = value;
            OnPropertyChanged(nameof(FieldPercOrBatchToken));
        }
    }

    private NorrorelTranslateToken? _fieldDiffPercOrBatchToken;

    public NorrorelTranslateToken? FieldDiffPercOrBatchToken
    {
        get => _fieldDiffPercOrBatchToken;
        private set
        {
            if (Equals(_fieldDiffPercOrBatchToken, value)) return;

            _fieldDiffPercOrBatchToken = value;
            OnPropertyChanged(nameof(FieldDiffPercOrBatchToken));
        }
    }

    /// <summary>
    /// Holds the single filter button; the filter handler finds it again by type.
    /// </summary>
    private NorrorelMenuItemCollection? _consolidatedCompositionButtons;

    public NorrorelMenuItemCollection? ConsolidatedCompositionButtons
    {
        get => _consolidatedCompositionButtons;
        private set
        {
            if (Equals(_consolidatedCompositionButtons, value)) return;

            _consolidatedCompositionButtons = value;
            OnPropertyChanged(nameof(ConsolidatedCompositionButtons));
        }
    }

    private NorrorelGridField? _typeGridField;
    /// <summary>
    /// Kept so SetTokensToPercentageOrBatch can replace the Type lookup's item list when the
    /// translated types change.
    /// </summary>
    public NorrorelGridField? TypeGridField
    {
        get => _typeGridField;
        private set
        {
            if (Equals(_typeGridField, value)) return;

            _typeGridField = value;
            OnPropertyChanged(nameof(TypeGridField));
        }
    }

    private RecipeMultiblendConsolidatedMaterialCompositionRowCollection? _consolidatedComposition;

    /// <summary>
    /// The grid reads this through DynamicItems, so assigning a new collection is enough to refresh
    /// it.
    /// </summary>
    public RecipeMultiblendConsolidatedMaterialCompositionRowCollection? ConsolidatedComposition
    {
        get => _consolidatedComposition;
        private set
        {
            if (Equals(_consolidatedComposition, value)) return;

            _consolidatedComposition = value;
            OnPropertyChanged(nameof(ConsolidatedComposition));
        }
    }

    private NorrorelGridContext<RecipeMultiblendConsolidatedMaterialCompositionRow>? _consolidatedCompositionContext;

    public NorrorelGridContext<RecipeMultiblendConsolidatedMaterialCompositionRow>? ConsolidatedCompositionContext
    {
        get => _consolidatedCompositionContext;
        private set
        {
            if (Equals(_consolidatedCompositionContext, value)) return;

            _consolidatedCompositionContext = value;
            OnPropertyChanged(nameof(ConsolidatedCompositionContext));
        }
    }

    private FormulaTranslatedEnumHelper? _formulaTranslatedEnumHelper;

    /// <summary>
    /// Owns the registration of translated enums for the current formula; its Token is stamped on
    /// every row, and the previous instance is unregistered before a new one replaces it.
    /// </summary>
    private FormulaTranslatedEnumHelper? FormulaTranslatedEnumHelper
    {
        get => _formulaTranslatedEnumHelper;
        set
        {
            if (Equals(_formulaTranslatedEnumHelper, value)) return;

            _formulaTranslatedEnumHelper = value;
            OnPropertyChanged(nameof(FormulaTranslatedEnumHelper));
        }
    }

    private NorrorelFilter<RecipeMultiblendConsolidatedMaterialCompositionRow>? _consolidatedCompositionFilter;

    /// <summary>
    /// Fixed filter read by the grid through DynamicFixedFilter; rebuilt by
    /// ApplyCompositionFilters.
    /// </summary>
    public NorrorelFilter<RecipeMultiblendConsolidatedMaterialCompositionRow>? ConsolidatedCompositionFilter
    {
        get => _consolidatedCompositionFilter;
        private set
        {
            if (Equals(_consolidatedCompositionFilter, value)) return;

            _consolidatedCompositionFilter = value;
            OnPropertyChanged(nameof(ConsolidatedCompositionFilter));
        }
    }

    private NorrorelFilterDropdownContext? _consolidatedCompositionFilterDropdownContext;

    /// <summary>
    /// Created once and reused, so later button builds keep the same dropdown state.
    /// </summary>
    public NorrorelFilterDropdownContext? ConsolidatedCompositionFilterDropdownContext
    {
        get => _consolidatedCompositionFilterDropdownContext;
        private set
        {
            if (Equals(_consolidatedCompositionFilterDropdownContext, value)) return;

            _consolidatedCompositionFilterDropdownContext = value;
            OnPropertyChanged(nameof(ConsolidatedCompositionFilterDropdownContext));
        }
    }

    private string? _filterMaterialsName;

    /// <summary>
    /// Name of a BestmixRecipeFilterMaterials entry; it selects the row filter and is persisted
    /// under _materialsFilterSettingKey.
    /// </summary>
    public string? FilterMaterialsName
    {
        get => _filterMaterialsName;
        private set
        {
            if (string.Equals(_filterMaterialsName, value, StringComparison.Ordinal)) return;

            _filterMaterialsName = value;
            OnPropertyChanged(nameof(FilterMaterialsName));
        }
    }

    private NorrorelTranslateToken? _filterMaterialsNameToken;

    /// <summary>
    /// Used as the key of the material-view entry in the dropdown's SelectedFilterValues.
    /// </summary>
    public NorrorelTranslateToken? FilterMaterialsNameToken
    {
        get => _filterMaterialsNameToken;
        private set
        {
            if (Equals(_filterMaterialsNameToken, value)) return;

            _filterMaterialsNameToken = value;
            OnPropertyChanged(nameof(FilterMaterialsNameToken));
        }
    }

    /// <summary>
    /// Order matters here: the header tokens must be set before the grid is built because the
    /// percentage columns take FieldPercOrBatchToken as their first header, and FilterMaterialsName
    /// must be set before the buttons are built because the dropdown preselects it.
    /// </summary>
    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        FieldPercOrBatchToken = NorrorelTranslateToken.NullToken;
        FieldDiffPercOrBatchToken = NorrorelTranslateToken.NullToken;

        // Apply materials filter from setting
        var materialsFilter = UserSettingsService.Data.GetValueForKey(_materialsFilterSettingKey.Name);
        // With no stored setting the All view is used.
        FilterMaterialsName = materialsFilter ?? BestmixRecipeFilterMaterials.All.Name;

        ConsolidatedCompositionContext = BuildConsolidatedCompositionContext();
        ConsolidatedCompositionButtons = BuildConsolidatedCompositionFormContext();

        // Builds the initial fixed filter from the restored material view.
        ApplyCompositionFilters();
    }

    public void OnGridControlGotFocus(INorrorelGridContext gridContext)
    {
        _controller.SetConsolidatedCompositionGridFocus(gridContext);
    }

    /// <summary>
    /// The rows are cleared in place only after initialization, since before that
    /// ConsolidatedComposition may still be null; the flag is reset either way.
    /// </summary>
    public void Clear()
    {
        // Clear view values
        if (Initialized)
        {
            ConsolidatedComposition!.Clear();
        }

        // Clear view model values
        Initialized = false;
    }

    public void ClearSensitivity()
    {
        // Intentionally does nothing for multiblend
    }

    /// <summary>
    /// Blanks the three previous-solution values on every row; does nothing before initialization.
    /// </summary>
    public void ClearPreviousSolution()
    {
        if (!Initialized) return;

        foreach (var material in ConsolidatedComposition!)
        {
            material.VisualPreviousSolutionAmountPercentage = null;
            material.VisualPreviousSolutionAmountAbsolute = null;
            material.VisualPreviousSolutionConsumption = null;
        }
    }

    /// <summary>
    /// ChangeRecipe runs only for a different formula instance, so repeated calls with the same
    /// object keep the current helper and tokens.
    /// </summary>
    public void InitializeConsolidatedComposition(FormulaData formula, RecipeMultiblendConsolidatedMaterialCompositionRowCollection consolidatedComposition)
    {
        if (!ReferenceEquals(Formula, formula))
        {
            ChangeRecipe(formula);
        }

        // Runs after ChangeRecipe so each row receives the Token of the helper that matches the
        // current formula.
        consolidatedComposition.ForEach(c => c.TranslatedEnumKey = FormulaTranslatedEnumHelper!.Token);

        ConsolidatedComposition = consolidatedComposition;

        Initialized = true;
    }

    #region Changing recipe
    /// <summary>
    /// Formula is stored first because SetTokensToPercentageOrBatch registers enums against it.
    /// Tokens are rebuilt only when the display type name differs from the cached one, for example
    /// when a new formula switches between percentage and batch display.
    /// </summary>
    private void ChangeRecipe(FormulaData formula)
    {
        Formula = formula;

        // Update using visual properties to ease clearing
        if (CompositionDisplayTypeName != Formula.Model.CompositionDisplayTypeName)
        {
            CompositionDisplayTypeName = Formula.Model.CompositionDisplayTypeName;
            SetTokensToPercentageOrBatch(CompositionDisplayTypeName);
        }
    }

    /// <summary>
    /// ToBatchWeight decides from the display type name whether amounts are shown as batch weight;
    /// the concentrate unit label is always empty here.
    /// </summary>
    private void SetTokensToPercentageOrBatch(string? compositionDisplayTypeName)
    {
        var toBatchWeight = FormulaDataVisualValuesHelper.ToBatchWeight(compositionDisplayTypeName);
        var concentrateUnitLabel = string.Empty;

        // Unregister old helper
        FormulaTranslatedEnumHelper?.UnRegister();

        FormulaTranslatedEnumHelper = new FormulaTranslatedEnumHelper(toBatchWeight, _unitDescription, concentrateUnitLabel, true);
        // Needs Formula already set, which ChangeRecipe guarantees.
        FormulaTranslatedEnumHelper.RegisterTranslatedConsolidatedCompositionEnumsForMultiblend(Formula!);

        if (IsInitialized)
        {
            // Replaces the Type lookup's choices with the newly translated constraint types,
            // ordered by DisplaySequence.
            TypeGridField!.GridContext!.Items = FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedConsolidatedMaterialConstraintTypes(FormulaTranslatedEnumHelper.Token)
                .OrderBy(x => x.DisplaySequence).ToList();
        }

        // Copied from the new helper; the grid columns pick them up through their DynamicToken
        // lambdas.
        FieldPercOrBatchToken = FormulaTranslatedEnumHelper.FieldPercOrBatchToken;
        FieldDiffPercOrBatchToken = FormulaTranslatedEnumHelper.FieldDiffPercOrBatchToken;
    }
    #endregion

    #region Build Grid Context
    /// <summary>
    /// Columns appear in the order of the Add calls. Optional columns depend on the constructor
    /// flags, the UseStatuses application setting and the UseProducts feature. Editable constraint
    /// columns send edits through SetConsolidatedCompositionConstraintValue with the row property
    /// name as field name and are locked on rows whose IsReadOnly is true.
    /// </summary>
    private NorrorelGridContext<RecipeMultiblendConsolidatedMaterialCompositionRow> BuildConsolidatedCompositionContext()
    {
        var ctx = new NorrorelGridContext<RecipeMultiblendConsolidatedMaterialCompositionRow>();
        var applicationSettings = new ApplicationSettings(ClientContext);

        // Display-only: the third argument is false here, the same flag the constraint columns
        // pass as true together with a setter.
        ctx.AddFieldNumeric(FormulaProjectCompositionGridFieldKey.Consumption, x => x.VisualConsumption, false, _comsumptionDecimals);

        if (_showCompareWithPreviousSolutionColumns)
        {
            // Reuses the Consumption key for its header, then WithFieldKey gives the
            // previous-solution column its own key.
            ctx.AddFieldNumeric(FormulaProjectCompositionGridFieldKey.Consumption, x => x.VisualPreviousSolutionConsumption, false, _comsumptionDecimals)
                .WithHeaderImage(BestmixImage.PreviousSolution)
                .WithFieldKey(FormulaProjectCompositionGridFieldKey.PreviousSolutionConsumption);

            ctx.AddFieldNumeric(BestmixToken.Field_Diff_Consumption, x => x.VisualConsumptionDiff, false, _comsumptionDecimals)
                .WithHeaderImage(BestmixImage.PreviousSolution)
                .WithFieldKey(FormulaProjectCompositionGridFieldKey.PreviousSolutionDiffConsumption);
        }

        ctx.AddFieldLabel(FormulaProjectCompositionGridFieldKey.Code, x => x.Code);
        ctx.AddFieldLabel(FormulaProjectCompositionGridFieldKey.Descr, x => x.Description);
        // Extended description is hidden by default.
        ctx.AddFieldLabel(FormulaProjectCompositionGridFieldKey.ExtDescr, x => x.ExtendedDescription).WithIsVisible(false);

        ctx.AddFieldLabel(FormulaProjectCompositionGridFieldKey.Customer, x => x.Customer);

        // The status column exists only when the application uses statuses, and is hidden by
        // default.
        if (applicationSettings.UseStatuses)
        {
            ctx.AddFieldLabel(FormulaProjectCompositionGridFieldKey.Status, x => x.Status).WithIsVisible(false);
        }

        // The seven row values the restrictions decorator reads, passed with each decorator below.
        Expression<Func<RecipeMultiblendConsolidatedMaterialCompositionRow, object?>>[] restrictions =
        [
            x => x.VisualMinimum,
            x => x.VisualMaximum,
            x => x.VisualLowerLimit,
            x => x.VisualUpperLimit,
            x => x.VisualRootMinimum,
            x => x.VisualRootMaximum,
            x => x.VisualAmountOnType
        ];

        // The property name is passed to both the setter and the decorator, so the controller
        // learns which constraint changed and the decorator knows which cell it styles.
        ctx.AddFieldNumeric(FormulaProjectCompositionGridFieldKey.Min, x => x.VisualMinimum, true, _compositionDecimals, arg => SetConsolidatedCompositionConstraintValue(nameof(RecipeMultiblendConsolidatedMaterialCompositionRow.VisualMinimum), arg))
            .WithDynamicIsReadonly<RecipeMultiblendConsolidatedMaterialCompositionRow>(row => row.IsReadOnly)
            .WithDecorator(x => ConsolidatedCompositionRestrictionsDecorator(x, nameof(RecipeMultiblendConsolidatedMaterialCompositionRow.VisualMinimum)), restrictions);
        ctx.AddFieldNumeric(FormulaProjectCompositionGridFieldKey.Max, x => x.VisualMaximum, true, _compositionDecimals, arg => SetConsolidatedCompositionConstraintValue(nameof(RecipeMultiblendConsolidatedMaterialCompositionRow.VisualMaximum), arg))
            .WithDynamicIsReadonly<RecipeMultiblendConsolidatedMaterialCompositionRow>(row => row.IsReadOnly)
            .WithDecorator(x => ConsolidatedCompositionRestrictionsDecorator(x, nameof(RecipeMultiblendConsolidatedMaterialCompositionRow.VisualMaximum)), restrictions);
        ctx.AddFieldNumeric(FormulaProjectCompositionGridFieldKey.LowerLimit, x => x.VisualLowerLimit, true, _compositionDecimals, arg => SetConsolidatedCompositionConstraintValue(nameof(RecipeMultiblendConsolidatedMaterialCompositionRow.VisualLowerLimit), arg))
            .WithDynamicIsReadonly<RecipeMultiblendConsolidatedMaterialCompositionRow>(row => row.IsReadOnly)
            .WithDecorator(x => ConsolidatedCompositionRestrictionsDecorator(x, nameof(RecipeMultiblendConsolidatedMaterialCompositionRow.VisualLowerLimit)), restrictions);
        ctx.AddFieldNumeric(FormulaProjectCompositionGridFieldKey.UpperLimit, x => x.VisualUpperLimit, true, _compositionDecimals, arg => SetConsolidatedCompositionConstraintValue(nameof(RecipeMultiblendConsolidatedMaterialCompositionRow.VisualUpperLimit), arg))
            .WithDynamicIsReadonly<RecipeMultiblendConsolidatedMaterialCompositionRow>(row => row.IsReadOnly)
            .WithDecorator(x => ConsolidatedCompositionRestrictionsDecorator(x, nameof(RecipeMultiblendConsolidatedMaterialCompositionRow.VisualUpperLimit)), restrictions);

        if (_showRootMinMaxColumns)
        {
            // Root minimum and maximum are editable only when the constructor allowed it.
            ctx.AddFieldNumeric(FormulaProjectCompositionGridFieldKey.RootMin, x => x.VisualRootMinimum, _rootMinMaxEditable, _compositionDecimals, arg => SetConsolidatedCompositionConstraintValue(nameof(RecipeMultiblendConsolidatedMaterialCompositionRow.VisualRootMinimum), arg))
                .WithDynamicIsReadonly<RecipeMultiblendConsolidatedMaterialCompositionRow>(row => row.IsReadOnly)
                .WithDecorator(x => ConsolidatedCompositionRestrictionsDecorator(x, nameof(RecipeMultiblendConsolidatedMaterialCompositionRow.VisualRootMinimum)), restrictions);
            ctx.AddFieldNumeric(FormulaProjectCompositionGridFieldKey.RootMax, x => x.VisualRootMaximum, _rootMinMaxEditable, _compositionDecimals, arg => SetConsolidatedCompositionConstraintValue(nameof(RecipeMultiblendConsolidatedMaterialCompositionRow.VisualRootMaximum), arg))
                .WithDynamicIsReadonly<RecipeMultiblendConsolidatedMaterialCompositionRow>(row => row.IsReadOnly)
                .WithDecorator(x => ConsolidatedCompositionRestrictionsDecorator(x, nameof(RecipeMultiblendConsolidatedMaterialCompositionRow.VisualRootMaximum)), restrictions);
        }

        // Header is the weight token filled with the composition unit description.
        ctx.AddFieldNumeric(_weightToken.WithParams(_unitDescription), x => x.VisualAmountAbsolute, false, _compositionDecimals)
            .WithFieldKey(_weightGridFieldKey);

        if (_showCompareWithPreviousSolutionColumns)
        {
            ctx.AddFieldNumeric(_previousSolutionWeightToken.WithParams(_unitDescription), x => x.VisualPreviousSolutionAmountAbsolute, false, _comsumptionDecimals)
                .WithHeaderImage(BestmixImage.PreviousSolution)
                .WithFieldKey(_weightGridFieldKeyForPreviousSolution);

            ctx.AddFieldNumeric(_weightTokenForPreviousSolutionDiff.WithParams(_unitDescription), x => x.VisualAmountAbsoluteDiff, false, _comsumptionDecimals)
                .WithHeaderImage(BestmixImage.PreviousSolution)
                .WithFieldKey(_weightGridFieldKeyForPreviousSolutionDiff);
        }

        // The initial header is the NullToken set in OnInitialized; DynamicToken re-reads
        // FieldPercOrBatchToken, so the percentage or batch header appears once
        // SetTokensToPercentageOrBatch has run.
        ctx.AddFieldNumeric(FieldPercOrBatchToken!, x => x.VisualAmountPercentage, false, _compositionDecimals)
            .WithFieldKey(FormulaProjectCompositionGridFieldKey.PercentBatch).DynamicToken = () => FieldPercOrBatchToken!;

        if (_showCompareWithPreviousSolutionColumns)
        {
            ctx.AddFieldNumeric(FieldPercOrBatchToken!, x => x.VisualPreviousSolutionAmountPercentage, false, _comsumptionDecimals)
                .WithHeaderImage(BestmixImage.PreviousSolution)
                .WithFieldKey(FormulaProjectCompositionGridFieldKey.PreviousSolutionPercOrBatch).DynamicToken = () => FieldPercOrBatchToken!;

            ctx.AddFieldNumeric(FieldDiffPercOrBatchToken!, x => x.VisualAmountPercentageDiff, false, _comsumptionDecimals)
                .WithHeaderImage(BestmixImage.PreviousSolution)
                .WithFieldKey(FormulaProjectCompositionGridFieldKey.PreviousSolutionDiffPercOrBatch).DynamicToken = () => FieldDiffPercOrBatchToken!;
        }

        // Only add product columns if production compare is enabled
        if (Permissions.HasFeature(BestmixFeature.UseProducts) && _showCompareWithProductionColumns)
        {
            ctx.AddFieldNumeric(BestmixToken.Field_Product, x => x.LinkedProductVisualAmountPercentage, false, _compositionDecimals)
                .WithFieldKey(FormulaProjectCompositionGridFieldKey.Product);
            ctx.AddFieldNumeric(BestmixToken.Field_DiffProductPercentage, x => x.LinkedProductVisualAmountPercentageDiff, false, _compositionDecimals)
                .WithFieldKey(FormulaProjectCompositionGridFieldKey.DiffProductPercentBatch);
        }

        // Typed text in a Type cell is matched against the start of each type's FilterCharacter.
        // The lookup starts with an empty list, filled later by SetTokensToPercentageOrBatch, and
        // each row's PossibleConstraintTypeCharacters limits its choices.
        var translateFilter = new NorrorelFilter<BestmixFormulaConsolidatedMaterialConstraintType>(x => x.FilterCharacter, NorrorelFilterOperator.BeginsWith);
        TypeGridField = ctx.AddFieldEnumLookup(FormulaProjectCompositionGridFieldKey.Type,
                x => x.TranslatedConstraintType, new List<BestmixFormulaConsolidatedMaterialConstraintType>(),
                translateFilter, x => x.PossibleConstraintTypeCharacters,
                true, SetConsolidatedCompositionConstraintType, false)
            .WithDynamicIsReadonly<RecipeMultiblendConsolidatedMaterialCompositionRow>(row => row.IsReadOnly);

        // Column-wide replace gets the grid's current selection so the dialog can offer "selected
        // rows" as a scope.
        TypeGridField.OnColumnReplaceValues = x => ConstraintTypeReplace(x, ctx.SelectedItems);

        // Read-only, but decorated like the constraint columns.
        ctx.AddFieldNumeric(FormulaProjectCompositionGridFieldKey.OnType, x => x.VisualAmountOnType, false, _compositionDecimals)
            .WithDecorator(x => ConsolidatedCompositionRestrictionsDecorator(x, nameof(RecipeMultiblendConsolidatedMaterialCompositionRow.VisualAmountOnType)), restrictions);

        // Price precision defaults to 2 when the user setting is missing.
        ctx.AddFieldNumeric(BestmixToken.Field_CostUnit, x => x.VisualCostPerUnit, false, UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name)?.FromJson<int>() ?? 2);

        ctx.AddFieldNumeric(FormulaProjectCompositionGridFieldKey.From, x => x.VisualFrom, false, _compositionDecimals);
        ctx.AddFieldNumeric(FormulaProjectCompositionGridFieldKey.Till, x => x.VisualTill, false, _compositionDecimals);

        // Lambdas rather than values, so replaced rows or filters are picked up without touching
        // the context.
        ctx.DynamicItems = () => ConsolidatedComposition;
        ctx.DynamicFixedFilter = () => ConsolidatedCompositionFilter;

        // User layout is attached first, then template settings, then the defaults below.
        ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_consolidatedCompositionGridSettingKey);

        ctx.ApplyTemplateSettings(_consolidatedCompositionGridTemplateSettings);
        ctx.EnableCustomRowColoring = true;

        // Default settings
        ctx.ShowAutoFilterRow = false;
        // The auto-filter row starts hidden but can be toggled by the user.
        ctx.EnableHideUnhideAutoFilterRow = true;

        return ctx;
    }

    private NorrorelMenuItemCollection BuildConsolidatedCompositionFormContext()
    {
        var buttons = new NorrorelMenuItemCollection();

        // Reuses an existing dropdown context so rebuilding the buttons keeps the current
        // selection.
        ConsolidatedCompositionFilterDropdownContext ??= CreateConsolidatedCompositionFilterContext();

        var filterButton = new NorrorelMenuFilterButton(ConsolidatedCompositionFilterDropdownContext);
        // Called once here, as the filter handler does after each change.
        filterButton.Filtercontext.FilterEdited();
        buttons.Add(filterButton);

        return buttons;
    }

    private NorrorelFilterDropdownContext CreateConsolidatedCompositionFilterContext()
    {
        var filterContext = new NorrorelFilterDropdownContext();

        // Offers every BestmixRecipeFilterMaterials entry, preselects the current
        // FilterMaterialsName and routes changes to OnMaterialViewFilterFieldEdited; All is the
        // default value.
        filterContext.AddEnumFilterCheckFieldsOr(BestmixRecipeFilterMaterials.GetAll(), BestmixRecipeFilterMaterials.GetByName(FilterMaterialsName), BestmixToken.UiLabel_FormulaMaterialView, OnMaterialViewFilterFieldEdited);
        filterContext.DefaultFilterValues.Add(BestmixRecipeFilterMaterials.All);

        // Add a "*key-label*" checkbox so the norrorel filter content in the popup will be something like "Material view: selected view"
        FilterMaterialsNameToken = BestmixToken.UiLabel_FormulaMaterialView;
        // The entry keyed by the view token holds one item, the selected view name.
        filterContext.SelectedFilterValues.Add(FilterMaterialsNameToken, []);
        filterContext.SelectedFilterValues[FilterMaterialsNameToken].Add(FilterMaterialsName);

        return filterContext;
    }
    #endregion

    #region Event handlers
    /// <summary>
    /// Ignored before initialization. Otherwise it stores and persists the new view name, clears
    /// AlwaysShow on every row, refreshes the filter button and rebuilds the fixed filter.
    /// </summary>
    private Task OnMaterialViewFilterFieldEdited(FilterArgs arg)
    {
        if (!Initialized) return Task.CompletedTask;

        FilterMaterialsName = arg.FilterFieldName;
        UserSettingsService.Data.SetValueForKey(_materialsFilterSettingKey.Name, FilterMaterialsName, false);

        ConsolidatedComposition?.ForEach(x => x.AlwaysShow = false);

        // First() relies on the filter button that BuildConsolidatedCompositionFormContext adds.
        ConsolidatedCompositionButtons!.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();

        ApplyCompositionFilters();
        return Task.CompletedTask;
    }
    #endregion

    #region Private methods

    /// <summary>
    /// InComposition keeps rows with InComposition true, Rejected keeps rows with Rejected true;
    /// any other name, including All, adds no condition. A new filter instance is assigned each
    /// time.
    /// </summary>
    private void ApplyCompositionFilters()
    {
        // we can not use NorrorelFilterDropdownContext as we must filter hardcoded 
        var tempFilterCollection = new NorrorelFilter<RecipeMultiblendConsolidatedMaterialCompositionRow>();
        if (FilterMaterialsName == BestmixRecipeFilterMaterials.InComposition.Name)
        {
            tempFilterCollection.AddFilterField(NorrorelBooleanOperator.And, x => x.InComposition, NorrorelFilterOperator.EqualTo, true);
        }
        else if (FilterMaterialsName == BestmixRecipeFilterMaterials.Rejected.Name)
        {
            tempFilterCollection.AddFilterField(NorrorelBooleanOperator.And, x => x.Rejected, NorrorelFilterOperator.EqualTo, true);
        }

        ConsolidatedCompositionFilter = new NorrorelFilter<RecipeMultiblendConsolidatedMaterialCompositionRow>(NorrorelBooleanOperator.And, tempFilterCollection);
    }

    /// <summary>
    /// The cell value is cast to double?, so an emptied cell is sent as null. The controller
    /// receives the formula id, the row's material id and concentrate flag, the property name and
    /// the amount.
    /// </summary>
    private async Task SetConsolidatedCompositionConstraintValue(string fieldName, RowCellValue arg)
    {
        var material = arg.CurrentRow as RecipeMultiblendConsolidatedMaterialCompositionRow;

        var amount = (double?)arg.CellValue;

        var argument = new FormulaDataSetConsolidatedCompositionConstraintValueArg(Formula!.Id, material!.MaterialId, material.IsConcentrate, fieldName, amount);

        await _controller.OnConsolidatedCompositionConstraintValueEdited(argument);
    }

    /// <summary>
    /// Same route as value edits, but the new type travels by its Name.
    /// </summary>
    private async Task SetConsolidatedCompositionConstraintType(RecipeMultiblendConsolidatedMaterialCompositionRow row, BestmixFormulaConsolidatedMaterialConstraintType constraintType)
    {
        // The type is sent as the name of the chosen constraint type.
        var argument = new FormulaDataSetConsolidatedCompositionConstraintTypeArg(Formula!.Id, row.MaterialId, row.IsConcentrate, constraintType.Name);

        await _controller.OnConsolidatedCompositionConstraintTypeEdited(argument);
    }

    /// <summary>
    /// Reads the row's seven restriction values and the solver's optimization type, then delegates
    /// styling to the shared restrictions decorator; fieldName tells it which cell is being drawn.
    /// </summary>
    private NorrorelGridCellDecoration ConsolidatedCompositionRestrictionsDecorator(RowCellValue arg, string fieldName)
    {
        var row = (RecipeMultiblendConsolidatedMaterialCompositionRow)arg.CurrentRow;
        var minimum = row.VisualMinimum;
        var maximum = row.VisualMaximum;
        var lowerLimit = row.VisualLowerLimit;
        var upperLimit = row.VisualUpperLimit;
        var rootMinimum = row.VisualRootMinimum;
        var rootMaximum = row.VisualRootMaximum;
        var onType = row.VisualAmountOnType;

        // Read the solver model
        var optimizationType = _controller.GetSolverModelOptimizationType();

        return CommonGridCellDecorators.RestrictionsDecorator(new RestrictionsDecoratorArg(fieldName, minimum, maximum, lowerLimit, upperLimit, onType, row,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            true,
            null,
            null,
            null,
            null,
            false,
            null,
            false,
            null,
            false,
            true,
            null,
            null,
            rootMinimum,
            rootMaximum,
            optimizationType,
            null,
            null,
            null,
            false));
    }

    /// <summary>
    /// Opens the replace dialog for the Type column. rows are the rows the column handed over; an
    /// empty or null list opens nothing. Both type lists stay empty when IsInitialized is false.
    /// </summary>
    private async Task ConstraintTypeReplace(IList rows, NorrorelObservableCollection<RecipeMultiblendConsolidatedMaterialCompositionRow> selectedRows)
    {
        if (rows == null || rows.Count <= 0) return;

        // Lazy cast, enumerated again by each All check and by the replace callback.
        var visibleRows = rows.Cast<RecipeMultiblendConsolidatedMaterialCompositionRow>();

        // We need a list of all NorrorelFormulaProjectCompositionConstraintType;
        var types = new List<BestmixFormulaConsolidatedMaterialConstraintType>();

        // We need two typegrids, one showing all types defined as ordered list, one showing only the enabled types as ordered list
        var allTypes = new List<BestmixFormulaConsolidatedMaterialConstraintType>();

        if (IsInitialized)
        {
            var translatedTypes = FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedConsolidatedMaterialConstraintTypes(FormulaTranslatedEnumHelper.Token)
                .OrderBy(x => x.DisplaySequence).ToList();

            // A type is offered for the all-rows scope only if its FilterCharacter contains every
            // visible row's PossibleConstraintTypeCharacters.
            types = translatedTypes.Where(constraintType =>
                    visibleRows.All(row =>
                        constraintType.FilterCharacter.Contains(row.PossibleConstraintTypeCharacters)))
                .ToList();

            // Same test against the selected rows; this list goes to selectedRowsListValues and
            // the previous one to allRowsListValues.
            allTypes = translatedTypes.Where(constraintType =>
                    selectedRows.All(row =>
                        constraintType.FilterCharacter.Contains(row.PossibleConstraintTypeCharacters)))
                .ToList();
        }

        // Null is not allowed as a new type, and the selection count tells the dialog whether a
        // selected-rows scope applies.
        var replacementConfig = new ReplaceCompositionTypeDialogViewModel<BestmixFormulaConsolidatedMaterialConstraintType>(
            FormulaCompositionGridFieldKey.Type.TranslateToken,
            replaceMethod: async (inputFields) =>
            {
                var newConstraintType = inputFields.NewValue as BestmixFormulaConsolidatedMaterialConstraintType;

                // For the all-rows scope, visible rows already carrying the new type by Name are
                // skipped; for the selected-rows scope every selected row is taken.
                IEnumerable<RecipeMultiblendConsolidatedMaterialCompositionRow> linesToReplace =
                    inputFields.NorrorelReplaceRowSelection != NorrorelReplaceRowSelection.SelectedRows
                        ? visibleRows.Where(r => ((NorrorelEnum)r.TranslatedConstraintType).Name != ((NorrorelEnum)newConstraintType!).Name)
                        : selectedRows;

                // Read-only rows are never changed.
                linesToReplace = linesToReplace.Where(x => !x.IsReadOnly);

                // With the replace-value-with option only rows whose current type Name equals the
                // old value remain.
                if (inputFields.SelectedReplaceOptionName == NorrorelReplaceDialogOption.ReplaceValueWith.Name)
                {
                    var oldConstraintType = inputFields.OldValue as BestmixFormulaConsolidatedMaterialConstraintType;
                    linesToReplace = linesToReplace.Where(r => ((NorrorelEnum)r.TranslatedConstraintType).Name == ((NorrorelEnum)oldConstraintType!).Name);
                }

                // Materialized before the awaits so the set of rows stays fixed while each row is
                // sent to the controller one after another.
                linesToReplace = linesToReplace.ToList();
                foreach (var consolidatedRowCompositionRow in linesToReplace) await SetConsolidatedCompositionConstraintType(consolidatedRowCompositionRow, newConstraintType!);
            },
            allRowsListValues: types,
            selectedRowsListValues: allTypes,
            allowNull: false,
            selectedRows.Count, true);

        // The replacement itself happens in the replaceMethod callback once the user confirms.
        await DialogProvider.ShowDialog(replacementConfig);
    }
    #endregion
}
