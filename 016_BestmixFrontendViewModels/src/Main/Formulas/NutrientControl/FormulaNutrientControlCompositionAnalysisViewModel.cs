/*
 * Drives a formula's nutrient control tab with two linked grids: an analysis grid of nutrient rows
 * and a hierarchical composition grid of material rows. The constructor builds both grid contexts
 * from expression-based row sources and marks a reload as pending. OnViewLoaded, or Invalidate
 * while the view is active, runs ReloadData, which chooses an analysis row and passes it to
 * SelectNutrient. SelectNutrient matches each composition row to the stored nutrient control
 * values for that nutrient, writes its analysis and contribution values, sets the header and
 * refreshes the grid. UpdateEntity rebuilds both contexts for a new formula, reusing the earlier
 * row sources, filters and sequencer.
 */
using System.Linq.Expressions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using BestmixNorrorelEnums = Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.NutrientControl;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.NutrientControl;

public class FormulaNutrientControlCompositionAnalysisViewModel : ViewModelBase
{
    /// <summary>
    /// Set when the composition grid still needs values pushed into it. ReloadData clears it, and
    /// the constructor and an inactive Invalidate set it.
    /// </summary>
    private bool _reloadData;
    /// <summary>
    /// Per-formula and per-material analysis values that SelectNutrient searches. Invalidate
    /// replaces them; when null, composition rows are left without analysis values.
    /// </summary>
    private List<NutrientControlCompositionAnalysisValue> _nutrientControlValues;
    /// <summary>
    /// Analysis row taken from the tab data. Every rebuilt analysis context preselects it, and
    /// ReloadData falls back to it when nothing is selected.
    /// </summary>
    private readonly AnalysisRow _selectedItem;
    /// <summary>
    /// Decimals for the weight and percentage composition columns. The absolute reference column
    /// always uses 4.
    /// </summary>
    private readonly int _compositionDecimals;
    private Formula _entity;
    private NorrorelGridContext<AnalysisRow> _analysisContext;
    private NorrorelTranslateToken _compositionHeader;
    private NorrorelGridContext<CompositionRow> _compositionContext;
    private ControlUserSetting _layoutControlUserSetting;
        
    #region Public properties

    /// <summary>
    /// Gets the formula.
    /// </summary>
    /// <value>The formula.</value>
    public Formula Entity
    {
        get => _entity;
        private set
        {
            if (Equals(_entity, value)) return;
            _entity = value;
            OnPropertyChanged();
        }
    }

    public NorrorelGridContext<AnalysisRow> AnalysisContext
    {
        get => _analysisContext;
        private set
        {
            if (Equals(_analysisContext, value)) return;
            _analysisContext = value;
            OnPropertyChanged();
        }
    }

    public NorrorelTranslateToken CompositionHeader
    {
        get => _compositionHeader;
        set
        {
            if (Equals(_compositionHeader, value)) return;
            _compositionHeader = value;
            OnPropertyChanged();
        }
    }

    public NorrorelGridContext<CompositionRow> CompositionContext
    {
        get => _compositionContext;
        private set
        {
            if (Equals(_compositionContext, value)) return;
            _compositionContext = value;
            OnPropertyChanged();
        }
    }

    public ControlUserSetting LayoutControlUserSetting
    {
        get => _layoutControlUserSetting;
        set
        {
            if (Equals(_layoutControlUserSetting, value)) return;
            _layoutControlUserSetting = value;
            OnPropertyChanged();
        }
    }

    #endregion Public properties

    #region Constructors

    public FormulaNutrientControlCompositionAnalysisViewModel(Formula entity, FormulaNutrientControlCompositionTabData compositionTabData, List<NutrientControlCompositionAnalysisValue> nutrientControlValues, int compositionDecimals)
    {
        Entity = entity;
        // Entity must already be assigned here, because the layout setting key is built from the
        // formula's mapped domain type category.
        LayoutControlUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelUserSettingKey.GetOrCreateKey(Entity.GetMappedDomainType().UserSettingCategory, BestmixNorrorelEnums.UserSettingKey.Formula_NutrientControlAnalysis_Layout.Name));
        _nutrientControlValues = nutrientControlValues;
        _selectedItem = compositionTabData.SelectedAnalysisRow;
        _compositionDecimals = compositionDecimals;

        // _selectedItem must be set before this call, because CreateAnalysisContext preselects it.
        // CreateCompositionContext reads Entity to decide on the concentrate column and the grid
        // user setting.
        CreateAnalysisContext(compositionTabData.DynamicAnalysisRows, compositionTabData.DynamicAnalysisFilter, compositionTabData.DynamicAnalysisSequencer);
        CreateCompositionContext(compositionTabData.DynamicCompositionRows, compositionTabData.DynamicCompositionFilter);

        // No values are filled in the constructor; the first OnViewLoaded does it through
        // ReloadData.
        _reloadData = true;
    }

    #endregion Constructors

    #region Interface implementation

    public override async Task OnViewLoaded()
    {
        await base.OnViewLoaded();
        // Reloads only when a reload is pending, so returning to the view does not recompute
        // unchanged values.
        if (_reloadData) await ReloadData();
    }

    #endregion Interface implementation

    #region Public methods

    /// <summary>
    /// Rebuilds both grid contexts so the formula-dependent parts (the concentrate column and the
    /// absolute or percentage grid setting) follow the new formula. Row sources, filters and the
    /// sequencer come from the current contexts, or null if there are none. It does not call
    /// ReloadData itself.
    /// </summary>
    public void UpdateEntity(Formula entity)
    {
        Entity = entity;

        #region Analysis Context

        var analysisExpression = AnalysisContext?.DynamicItems;
        var analysisFilter = AnalysisContext?.DynamicFixedFilter;
        var analysisSequencer = AnalysisContext?.DynamicSequencer;
        CreateAnalysisContext(analysisExpression, analysisFilter, analysisSequencer);
        #endregion

        #region Composition context

        var compositionExpression = CompositionContext?.DynamicItems;
        var compositionFilter = CompositionContext?.DynamicFixedFilter;
        CreateCompositionContext(compositionExpression, compositionFilter);
        #endregion
    }

    /// <summary>
    /// Stores the new values. If the view is active, they are applied at once; otherwise they wait
    /// for the next OnViewLoaded.
    /// </summary>
    public async Task Invalidate(List<NutrientControlCompositionAnalysisValue> nutrientControlValues)
    {
        _nutrientControlValues = nutrientControlValues;
        if (IsActive)
            await ReloadData();
        else
            _reloadData = true;
    }

    public async Task ReloadData()
    {
        // Cleared first, so a reload that is already running is not triggered a second time from
        // OnViewLoaded.
        _reloadData = false;

        // A selection the user already made is kept. Only when nothing is selected does the code
        // use the preselected row, then the first visible row, and write that choice back to the
        // grid. If there is no context, the row stays null and SelectNutrient returns at once.
        var analysisRow = AnalysisContext?.SelectedItem;
        if (analysisRow == null && AnalysisContext != null)
        {
            // VisibleItems is a delegate on the context. If it is unset, the fallback is only
            // _selectedItem.
            var visibleAnalysisRows = AnalysisContext.VisibleItems?.Invoke().Cast<AnalysisRow>();
            analysisRow = _selectedItem ?? visibleAnalysisRows?.FirstOrDefault();
            AnalysisContext.SelectedItem = analysisRow;
        }
        
        await SelectNutrient(analysisRow);
    }

    /// <summary>
    /// Builds a new analysis grid context: nutrient label columns, a decorated value column and a
    /// calculated value column. Selection changes feed SelectNutrient. The caller's row, filter and
    /// sequencer expressions are attached, and the result replaces AnalysisContext.
    /// </summary>
    private void CreateAnalysisContext(Expression<Func<IEnumerable<AnalysisRow>>> dynamicAnalysisRows, Expression<Func<INorrorelFilter>> dynamicAnalysisFilter, Expression<Func<INorrorelSequencer>> dynamicAnalysisSequencer)
    {
        var analysisContext = new NorrorelGridContext<AnalysisRow>();

        analysisContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Nutrient.Code);
        analysisContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Nutrient.DescriptionText);
        analysisContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Nutrient.ExtendedDescriptionText).WithIsVisible(false);
        analysisContext.AddFieldLabel(BestmixToken.Field_Unit, x => x.Unit.DescriptionOrNoDescription);
        analysisContext.AddFieldLabel(BestmixToken.Field_ConstraintType, x => x.NutrientValueType.DisplayValue);

        // The two row properties that FormulaAnalysisDecorator reads, passed along with the
        // decorator.
        var decoratedProperties = new Expression<Func<AnalysisRow, object>>[]
        {
            x => x.CalculatedDisplayValueOnType, 
            x => x.AnalysisValue.SupplyFromEquation
        };
        // Both numeric columns take their decimals from each row's NumberOfDecimals, not from a
        // fixed count.
        analysisContext.AddFieldNumeric(NorrorelTranslateToken.Field_Value, x => x.CalculatedDisplayValueOnType, false, x => x.NumberOfDecimals).WithDecorator(x => FormulaAnalysisDecorator(x, nameof(AnalysisRow.CalculatedDisplayValueOnType)), decoratedProperties);

        analysisContext.AddFieldNumeric(BestmixToken.Field_ValueCalculated, x => x.DisplayValueOnType.Value, false, x => x.NumberOfDecimals);

        // Every selection change in the analysis grid recomputes the composition grid for the
        // newly selected nutrient.
        analysisContext.SelectedItemChanged = SelectNutrient;

        // The new context is rebuilt with only the preselected row selected, even when
        // UpdateEntity replaces a context in which the user had selected another row.
        analysisContext.SelectedItems.Clear();
        if (_selectedItem != null)
        {
            analysisContext.SelectedItems.Add(_selectedItem);
            analysisContext.SelectedItem = _selectedItem;
        }

        analysisContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(BestmixNorrorelEnums.UserSettingKey.Formula_NutrientControlAnalysis_AnalysisGrid);

        analysisContext.DynamicItems = dynamicAnalysisRows;
        analysisContext.DynamicFixedFilter = dynamicAnalysisFilter;
        analysisContext.DynamicSequencer = dynamicAnalysisSequencer;

        AnalysisContext = analysisContext;
    }

    /// <summary>
    /// Returns an empty decoration unless all three conditions hold. The value must come from an
    /// equation (true, not null), the cell must be the Value column, and manual analysis must not
    /// be allowed. For example, SupplyFromEquation true and AllowManualAnalysis false add the
    /// equation icon; AllowManualAnalysis true adds nothing.
    /// </summary>
    private NorrorelGridCellDecoration FormulaAnalysisDecorator(RowCellValue x, string fieldName)
    {
        var currentRow = (AnalysisRow)x.CurrentRow;
        var decorator = new NorrorelGridCellDecoration();

        if (currentRow.AnalysisValue.SupplyFromEquation == true && fieldName == nameof(AnalysisRow.CalculatedDisplayValueOnType) && currentRow.AllowManualAnalysis == false)
        {
            decorator.Icons.Add(new NorrorelGridIcon(BestmixImage.Equation, BestmixToken.ErrMsg_CalculatedByEquation));
        }

        return decorator;
    }

    /// <summary>
    /// Fills the composition grid with the given nutrient's per-material figures and sets the
    /// header above it.
    /// </summary>
    private async Task SelectNutrient(AnalysisRow analysisRow)
    {
        // Nothing changes, including the header, when no row is given or the composition grid has
        // no row source.
        if (analysisRow == null || CompositionContext?.DynamicItems == null) return;

        // Picks the header decimals by constraint type name: Absolute uses the absolute decimals,
        // OnVolume the volume decimals, and any other type the weight-base decimals. The
        // composition cells use analysisRow.NumberOfDecimals instead.
        var numberOfDecimalsToDisplay = analysisRow.NutrientConstraint.ConstraintTypeName == BestmixNorrorelEnums.BestmixFormulaNutrientValueType.Absolute.Name ? analysisRow.AnalysisValue.NutrientDisplayFormatter.AbsoluteNumberOfDecimals : analysisRow.NutrientConstraint.ConstraintTypeName == BestmixNorrorelEnums.BestmixFormulaNutrientValueType.OnVolume.Name ? analysisRow.AnalysisValue.NutrientDisplayFormatter.VolumeBaseNumberOfDecimals : analysisRow.AnalysisValue.NutrientDisplayFormatter.WeightBaseNumberOfDecimals;
        var calculatedValue = analysisRow.DisplayValueOnType?.Value;
        var displayValue = calculatedValue.Round(numberOfDecimalsToDisplay);
        var unitDescription = analysisRow.Unit.DescriptionOrNoDescription;

        // Example: a calculated value of 12.3456 with two header decimals shows as 12.35, followed
        // by the unit description, in parentheses after the nutrient name.
        CompositionHeader = $"{analysisRow.Nutrient.DisplayValue} ({displayValue} {unitDescription})".AsToken();
        if (_nutrientControlValues != null)
        {
            // Flattens the Analysis entries for this nutrient from every stored value. Each entry
            // is keyed by formula id, material id and concentrate flag. Two entries with the same
            // key make ToDictionary throw.
            var analysisValues = _nutrientControlValues.SelectMany(x => x.Analysis.Where(y => y.NutrientId == analysisRow.NutrientId), (recipeNutrientControlAnalysisValue, recipeNutrientControlNutrientValue) => new { recipeNutrientControlAnalysisValue, recipeNutrientControlNutrientValue }).ToDictionary(x => new { x.recipeNutrientControlAnalysisValue.FormulaTypedId, x.recipeNutrientControlAnalysisValue.MaterialTypedId, x.recipeNutrientControlAnalysisValue.IsConcentrate }, x => x.recipeNutrientControlNutrientValue);
            // The row expression is compiled and run on every call, so values are written onto
            // whatever row objects it yields at that moment.
            var compositionRows = CompositionContext.DynamicItems.Compile().Invoke();
            foreach (var compositionRow in compositionRows)
            {
                // A composition row's ParentFormulaTypedId is matched against the value's
                // FormulaTypedId. With no match the value is null, so the row's analysis and
                // contribution become null and its enzyme flag false.
                analysisValues.TryGetValue(new { FormulaTypedId = compositionRow.ParentFormulaTypedId, compositionRow.MaterialTypedId, compositionRow.IsConcentrate }, out var nutrientAnalysisValue);
                compositionRow.NumberOfDecimals = analysisRow.NumberOfDecimals;
                // Chooses the display value by nutrient value type: Absolute, OnProduct, OnDM or
                // OnRef. Any other type, including OnVolume, leaves the analysis empty.
                compositionRow.VisualAnalysis = analysisRow.NutrientValueType == BestmixFormulaNutrientValueType.Absolute ? nutrientAnalysisValue?.DisplayValueAbsolute : analysisRow.NutrientValueType == BestmixFormulaNutrientValueType.OnProduct ? nutrientAnalysisValue?.DisplayValueOnProduct : analysisRow.NutrientValueType == BestmixFormulaNutrientValueType.OnDM ? nutrientAnalysisValue?.DisplayValueOnDryMatter : analysisRow.NutrientValueType == BestmixFormulaNutrientValueType.OnRef ? nutrientAnalysisValue?.DisplayValueOnReferenceNutrient : null;
                // Contribution is stored as a fraction. A fraction of 0.25 shows as 25, and with a
                // calculated value of 40 the absolute contribution is 0.25 × 40 = 10. Both
                // contribution columns are null for OnVolume, and the absolute one is null when no
                // calculated value exists.
                compositionRow.VisualContributionPercentage = analysisRow.NutrientValueType != BestmixFormulaNutrientValueType.OnVolume ? nutrientAnalysisValue?.ContributionPercentage * 100.0 : null;
                compositionRow.VisualContributionAbsolute = analysisRow.NutrientValueType != BestmixFormulaNutrientValueType.OnVolume ? nutrientAnalysisValue?.ContributionPercentage * calculatedValue : null;
                compositionRow.IsInfluencedByEnzyme = nutrientAnalysisValue?.IsInfluencedByEnzyme ?? false;
            }
        }

        await Task.FromResult(true);

        // The refresh always runs, so the header and any values written onto rows appear in the
        // grid.
        CompositionContext.RefreshData.Invoke();
    }

    /// <summary>
    /// Builds a new hierarchical composition grid context. Some columns depend on application
    /// settings, on the formula and on the working unit system. The result replaces
    /// CompositionContext; SelectNutrient later fills its analysis and contribution columns.
    /// </summary>
    private void CreateCompositionContext(Expression<Func<IEnumerable<CompositionRow>>> dynamicCompositionRows, Expression<Func<INorrorelFilter>> dynamicCompositionFilter)
    {
        var applicationSettings = new ApplicationSettings(ApplicationServices.ClientContext);

        var compositionContext = new NorrorelGridContext<CompositionRow>();

        compositionContext.AddFieldText(NorrorelTranslateToken.Field_Code, x => x.Material.Code, false).WithDecorator(ValueDecoratingCode, Array.Empty<Expression<Func<CompositionRow, object>>>());
        compositionContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.MaterialDescription);
        compositionContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Material.ExtendedDescriptionText).WithIsVisible(false);
        compositionContext.AddFieldLabel(BestmixToken.Field_Site, x => x.Site.DescriptionOrNoDescription);
        compositionContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer.DescriptionOrNoDescription);
        compositionContext.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.Version, false);
        // The Status column is added, hidden, only when recipe statuses or statuses are enabled.
        if (applicationSettings.UseRecipeStatuses || applicationSettings.UseStatuses)
        {
            compositionContext.AddFieldLabel(BestmixToken.Field_Status, x => x.Status.DescriptionOrNoDescription).WithIsVisible(false);
        }

        // The concentrate column appears only for formulas formulated as concentrate. The same
        // flag is part of the key SelectNutrient uses to match values.
        if (Entity.FormulateAsConcentrate)
        {
            compositionContext.AddFieldCheckBox(BestmixToken.Field_Concentrate, x => x.IsConcentrate, false).WithIsSortable(false);
        }

        var workingDataSet = new WorkingDataSet(ClientContext);
        // With no unit system or composition unit, the weight column headers get an empty unit
        // parameter.
        var compositionColumnHeader = workingDataSet.UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty;
        compositionContext.AddFieldNumeric(BestmixToken.Field_Weight_Unit.WithParams(compositionColumnHeader), x => x.CompositionValue.VisualAmountAbsoluteMainFE, false, _compositionDecimals);
        compositionContext.AddFieldNumeric(BestmixToken.Field_UnitDM.WithParams(compositionColumnHeader), x => x.CompositionValue.VisualAmountAbsoluteDMMainFE, false, _compositionDecimals);
        compositionContext.AddFieldNumeric(BestmixToken.Field_AbsoluteRef, x => x.CompositionValue.VisualAmountAbsoluteRefMainFE, false, 4);

        // In batch weight display, the three percentage columns keep their bindings and only
        // switch to batch labels.
        var onBatchWeight = IsToBatchWeight();
        compositionContext.AddFieldNumeric(onBatchWeight ? BestmixToken.Field_Batch : BestmixToken.Field_Percentage, x => x.CompositionValue.VisualAmountPercentageMainFE, false, _compositionDecimals);
        compositionContext.AddFieldNumeric(onBatchWeight ? BestmixToken.Field_BatchDM : BestmixToken.Field_PercentageDM, x => x.CompositionValue.VisualAmountPercentageDMMainFE, false, _compositionDecimals);
        compositionContext.AddFieldNumeric(onBatchWeight ? BestmixToken.Field_BatchRef : BestmixToken.Field_PercentageRef, x => x.CompositionValue.VisualAmountPercentageRefMainFE, false, _compositionDecimals);
        
        // The decorator depends on IsInfluencedByEnzyme, which SelectNutrient sets on each row.
        compositionContext.AddFieldNumeric(BestmixToken.Field_Analysis, x => x.VisualAnalysis, false, x => x.NumberOfDecimals).WithDecorator<CompositionRow>(IngredientAnalysisDecorator, x => x.IsInfluencedByEnzyme);
        compositionContext.AddFieldNumeric(BestmixToken.Field_ContributionAbsolute, x => x.VisualContributionAbsolute, false, x => x.NumberOfDecimals);
        compositionContext.AddFieldNumeric(BestmixToken.Field_ContributionPercentage, x => x.VisualContributionPercentage, false, 2);

        // Absolute and percentage formulas keep separate saved grid layouts.
        var composition = Entity.HasAbsoluteComposition ? BestmixNorrorelEnums.UserSettingKey.Formula_NutrientControlAnalysis_AbsoluteCompositionGrid : BestmixNorrorelEnums.UserSettingKey.Formula_NutrientControlAnalysis_PercentageCompositionGrid;
        compositionContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(composition);

        compositionContext.DynamicItems = dynamicCompositionRows;
        compositionContext.DynamicFixedFilter = dynamicCompositionFilter;
        compositionContext.IsHierarchical = true;

        // Expand and Collapse are always enabled and act on the whole hierarchy.
        compositionContext.ContextMenuItems = new NorrorelMenuItemCollection
        {
            new NorrorelMenuButton(BestmixToken.Button_Expand, BestmixImage.ExpandAll, CommandBuilder.CreateAsync(ExpandAll, () => true), () => true),
            new NorrorelMenuButton(BestmixToken.Button_Collapse, BestmixImage.CollapseAll, CommandBuilder.CreateAsync(CollapseAll, () => true), () => true)
        };

        CompositionContext = compositionContext;
    }

    Task ExpandAll()
    {
        // The null-forgiving operator asserts that the grid has set this delegate. The command
        // only runs once the grid exists.
        CompositionContext.ExpandAllNodes!();
        return Task.CompletedTask;
    }

    Task CollapseAll()
    {
        CompositionContext.CollapseAllNodes!();
        return Task.CompletedTask;
    }


    /// <summary>
    /// True only when the formula's display type override names OnBatchWeight. Any other value,
    /// null included, gives percentage labels.
    /// </summary>
    private bool IsToBatchWeight() => Entity.CompositionDisplayTypeNameOverride == BestmixNorrorelEnums.BestmixCompositionDisplayType.OnBatchWeight.Name;

    /// <summary>
    /// Shows the row's image as an icon without a tooltip token in the code column. Rows without an
    /// image get an empty decoration.
    /// </summary>
    private NorrorelGridCellDecoration ValueDecoratingCode(RowCellValue<CompositionRow> arg)
    {
        var decorator = new NorrorelGridCellDecoration();

        var currentRow = arg.CurrentRow;
        if (currentRow.Image != null)
        {
            decorator.Icons.Add(new NorrorelGridIcon(currentRow.Image, (NorrorelTranslateToken)null));
        }

        return decorator;
    }

    /// <summary>
    /// Colours the analysis cell yellow for rows whose value is influenced by an enzyme; other rows
    /// get no colour.
    /// </summary>
    private NorrorelGridCellDecoration IngredientAnalysisDecorator(RowCellValue x)
    {
        var currentRow = (CompositionRow)x.CurrentRow;
        var decorator = new NorrorelGridCellDecoration();

        if (currentRow.IsInfluencedByEnzyme)
        {
            decorator.BackgroundColor = BestmixColor.GridCellColorYellow;
        }

        return decorator;
    }
        #endregion Public methods
    }
