/*
 * Requests a parametrics calculation for a formula or formula project from the server, then lays
 * the returned results out as one or several read-only grids on a wizard page. Each activation
 * calls InitParametricsTab, which recomputes only when the shared state marks the parametrics as
 * stale. It picks the request shape by the runtime type of the domain object and stores the result
 * list. For projects it then fills the X and Y step values locally with CalculateSteps. Grid
 * building reads ParametricsResult and the shared Parametrics entity to make column bands and
 * header texts through GetHeaderTokenForAxis.
 */
using System.Globalization;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Parametrics;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Enums;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Wizard.ParametricsPages.Formulas.Evaluation;

/// <summary>
///   A view model that shows the parametrics result for a formula.
///   It uses the <see cref="ParametricsEvaluationDataViewModel" /> which takes as constructor parameter a
///   <see cref="Norrorel.Framework.DomainObjects.DomainObject" /> which must be a <see cref="Formula" />
///   or a <see cref="FormulaProject" />.
/// </summary>
public class ParametricsEvaluationDataViewModel
    : WizardPageViewModelBase,
      IHasEntity<Parametrics>
{
    /// <summary>
    /// Holds the Parametrics entity and the refresh flag. Entity is not cached here but read from
    /// this object on every access, so every use sees the shared state's current object.
    /// </summary>
    private readonly ISharedEvaluationParametrics                      _sharedState;
    /// <summary>
    /// Typed only as DomainObject. InitParametricsTab accepts a Formula or a FormulaProject and
    /// throws ArgumentOutOfRangeException for any other type, including null, because type patterns
    /// never match null.
    /// </summary>
    private readonly Norrorel.Framework.DomainObjects.DomainObject        _formulaOrFormulaProject;

    /// <inheritdoc cref="IHasEntity{T}.Entity" />
    public Parametrics Entity
        => _sharedState.Parametrics;

    /// <summary>
    /// Explicit non-generic interface member that returns the same object as Entity.
    /// </summary>
    Norrorel.Framework.DomainObjectInterfaces.IDomainObject
        IHasEntity.Entity
        => Entity;

    private bool _isNewlyCreatedEntity;

    /// <summary>
    ///   Is the current <see cref="Entity" /> newly created in this wizard session.
    /// </summary>
    public bool IsNewlyCreatedEntity
    {
        get => _isNewlyCreatedEntity;
        set
        {
            // A same-value assignment returns early so no change notification is raised. The other
            // setters in this class follow the same pattern.
            if (_isNewlyCreatedEntity == value)
                return;

            _isNewlyCreatedEntity = value;
            OnPropertyChanged();
        }
    }

    /// <inheritdoc />
    public override NorrorelTranslateToken
        DisplayToken
        => BestmixToken.UiLabel_Parametrics;

    private bool _parametricsContentVisible;

    /// <summary>
    /// Set to false at the start of InitParametricsTab and to true at its end, so the content stays
    /// hidden while a calculation runs. If the calculation throws, it stays false.
    /// </summary>
    public bool ParametricsContentVisible
    {
        get => _parametricsContentVisible;
        set
        {
            if (_parametricsContentVisible == value)
                return;

            _parametricsContentVisible = value;
            OnPropertyChanged();
        }
    }

    private bool _showMultipleGrids;

    /// <summary>
    ///   we either have one or three grids to show
    /// </summary>
    public bool ShowMultipleGrids
    {
        get => _showMultipleGrids;
        set
        {
            if (_showMultipleGrids == value)
                return;

            _showMultipleGrids = value;
            // ShowSingleGrid is derived from this field, so its change is raised here as well.
            // Without it, a binding to ShowSingleGrid would keep showing the old value.
            OnPropertyChanged(nameof(ShowSingleGrid));
            OnPropertyChanged(nameof(ShowMultipleGrids));
        }
    }

    public bool ShowSingleGrid
        => !ShowMultipleGrids;

    private List<ParametricsEquationResult>? _parametricsResult;

    public List<ParametricsEquationResult>? ParametricsResult
    {
        get => _parametricsResult;
        set
        {
            // Equals on a List compares references, so assigning a newly deserialized list always
            // notifies, even when its contents match the old list.
            if (Equals(_parametricsResult, value))
                return;

            _parametricsResult = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Used when ShowMultipleGrids is true. Each entry pairs a Z-step header with the grid for that
    /// result.
    /// </summary>
    private List<ParametricsGridData>? _parametricsResultGridData;

    public List<ParametricsGridData>? ParametricsResultGridData
    {
        get => _parametricsResultGridData;
        set
        {
            if (Equals(_parametricsResultGridData, value))
                return;

            _parametricsResultGridData = value;
            OnPropertyChanged();
        }
    }

    private INorrorelGridContext? _parametricsNoZaxisResultGridContext;

    /// <summary>
    /// Used in the single-grid case, when the only result has no Z step.
    /// </summary>
    public INorrorelGridContext? ParametricsNoZaxisResultGridContext
    {
        get => _parametricsNoZaxisResultGridContext;
        set
        {
            if (Equals(_parametricsNoZaxisResultGridContext, value))
                return;

            _parametricsNoZaxisResultGridContext = value;
            OnPropertyChanged();
        }
    }

    private ToggleView _comparisonView;

    /// <summary>
    ///   How to compare several <see cref="Bestmix.Domain.Dtos.Formula_.FormulaEvaluationResult" />-objects among
    ///   each other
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
        }
    }

    /// <summary>
    ///   Toolbar actions require this
    /// </summary>
    public string ComparisonViewToolTip
        => (string)BestmixToken.Tooltip_View;

    /// <summary>
    /// Set in the constructor, so the null-forgiving initializer is never observed after
    /// construction.
    /// </summary>
    private ParametricsDataWrapperViewModel _dataViewModel = null!;

    /// <summary>
    ///   A wrapper around <see cref="ParametricsEvaluationDataViewModel" /> used for smart ui elements
    /// </summary>
    public ParametricsDataWrapperViewModel DataViewModel
    {
        get => _dataViewModel;
        set
        {
            if (Equals(_dataViewModel, value))
                return;

            _dataViewModel = value;
            OnPropertyChanged();
        }
    }

    /// <summary>ctor</summary>
    /// <param name="sharedState"><inheritdoc cref="_sharedState" /></param>
    /// <param name="formulaOrFormulaProject"><inheritdoc cref="_formulaOrFormulaProject" /></param>
    /// <exception cref="System.ArgumentNullException"></exception>
    public ParametricsEvaluationDataViewModel(ISharedEvaluationParametrics sharedState,
                                              Norrorel.Framework.DomainObjects.DomainObject formulaOrFormulaProject)
    {
        // The formula argument is not checked here. An unsupported value only fails later, in
        // InitParametricsTab.
        _sharedState             = sharedState ?? throw new System.ArgumentNullException();

        base.Header              = BestmixToken.UiLabel_Parametrics;
        _formulaOrFormulaProject = formulaOrFormulaProject;

        // TabView is the starting comparison view. SwitchView changes it later without recomputing
        // anything.
        ComparisonView           = ToggleView.TabView;
        // The wrapper holds a reference back to this instance, letting UI elements reach it
        // through ComparisonViewModel.
        DataViewModel            = new(this);
    }

    /// <inheritdoc />
    public override async System.Threading.Tasks.Task
        OnActivated()
    {
        await base.OnActivated();
        // Runs on every activation, but the server call inside is gated by the shared refresh
        // flag.
        await InitParametricsTab();
    }

    /// <remarks>
    ///   the <see cref="InitParametricsTab" /> is called  on activated
    /// </remarks>
    /// <param name="view"></param>
    public void
        SwitchView(ToggleView view)
        => ComparisonView = view;

    /// <summary>
    ///   Init and eval the parametrics and its result grids (one for each Z-axis step)
    ///   But only if <see cref="ISharedEvaluationParametrics.ParametricsNeedsRefresh" /> is <see langword="true" />
    /// </summary>
    private async System.Threading.Tasks.Task
        InitParametricsTab()
    {
        ParametricsContentVisible = false;

        // When the flag is false, the previous result and grids are kept and only the visibility
        // is toggled off and on.
        if (_sharedState.ParametricsNeedsRefresh)
        {
            // The wait cursor and the busy indicator are both disposed when this block ends, after
            // the grids are built but before the refresh flag is cleared.
            using (WaitCursor.CreateWaitCursor())
            using (new BusyIndicator(this))
            {
                // Clearing first raises a change, so bound views drop the old result while the
                // request runs.
                ParametricsResult = null;

                switch (_formulaOrFormulaProject)
                {
                    case Formula formula:
                    {
                        // A single formula is sent as its typed id plus its JSON without related
                        // data. The server's answer is deserialized into the list of equation
                        // results.
                        Norrorel.Framework.Core.FunctionResponse functionResponse
                            = await ExecuteFunction(Bestmix.Domain.ApiFunctions.ApiFunction
                                                           .ParametricsCalculateEquationResult,
                                                    Entity,
                                                    new Norrorel.Framework.Core.FunctionArgument
                                                    {
                                                        TypedId
                                                            = formula.GetTypedId(),
                                                        Json
                                                            = formula.ToJsonWithoutRelatedData(),
                                                    });

                        ParametricsResult = functionResponse.Result.Json.FromJson<List<ParametricsEquationResult>>();

                        break;
                    }
                    case FormulaProject formulaProject:
                    {
                        // A project is sent as its typed id plus its working copy id, with no
                        // JSON.
                        Norrorel.Framework.Core.FunctionResponse functionResponse
                            = await ExecuteFunction(Bestmix.Domain.ApiFunctions.ApiFunction
                                                           .ParametricsCalculateEquationResult,
                                                    Entity,
                                                    new Norrorel.Framework.Core.FunctionArgument()
                                                       .WithTypedId(formulaProject.GetTypedId())
                                                       .WithInt(formulaProject.WorkingCopyId));

                        ParametricsResult = functionResponse.Result.Json.FromJson<List<ParametricsEquationResult>>();

                        // Only this branch fills the X and Y step values locally. For a single
                        // formula the result is used as returned.
                        FillSteps();

                        break;
                    }
                    default: throw new System.ArgumentOutOfRangeException();
                }

                // Exactly one result without a Z step means a plain two-axis table. Any other
                // shape, such as three results with Z steps 0, 5 and 10, gets one grid per result.
                if (ParametricsResult!.Count == 1
                    && ParametricsResult[0]
                      .StepZaxis
                      .HasValue
                    == false)
                {
                    ShowMultipleGrids = false;

                    // Index 0 is the only result in this case.
                    ParametricsNoZaxisResultGridContext
                        = CreateParametricsResultGridContext(0);
                }
                else
                {
                    // we have Z-axis values to render grids for
                    ShowMultipleGrids = true;
                    CreateAndSetParametricsResultGridContexts();
                }
            }

            // Cleared only after the grids are built, so an exception above leaves the flag set
            // and the next activation tries again.
            _sharedState.ParametricsNeedsRefresh = false;
        }

        ParametricsContentVisible = true;
    }

    /// <summary>
    ///   Only used by version via wizard
    /// </summary>
    private void FillSteps()
    {
        // Y steps are assigned by row position: row j of every result gets ySteps[j], and j
        // restarts at 0 for each result, so every Z grid shows the same Y labels.
        List<double?> ySteps = CalculateSteps(true);

        for (int i = 0; i < ParametricsResult!.Count; i++)
        {
            int j = 0;

            foreach (ParametricsEquationResultRow parametricsEquationResultRow in ParametricsResult[i]
                                                                                 .ParametricsEquationResultRowCollection)
            {
                parametricsEquationResultRow.StepYaxis = ySteps[j];
                j++;
            }
        }

        // X steps go only into the cells of the first row of the first result, because
        // CreateParametricsResultGridContext reads its column captions from exactly those cells.
        List<double?> xSteps = CalculateSteps(false);

        ParametricsEquationResultRow? firstRow = ParametricsResult.FirstOrDefault()
                                                                 ?.ParametricsEquationResultRowCollection
                                                                  .FirstOrDefault();

        // The loop runs over xSteps, not over the cells. If there is no first row, the
        // null-conditional skips each assignment.
        for (int i = 0; i != xSteps.Count; i++)
            firstRow
                ?.CellValues[i]
                .StepXaxis
                =
                xSteps[i];
    }

    /// <summary>
    ///   Create several grids to show for each Z-axis step
    /// </summary>
    private void CreateAndSetParametricsResultGridContexts()
    {
        // Builds one header-and-grid pair per result, in result order. The Z header shows that
        // result's StepZaxis with two decimals, so 5 becomes 5.00.
        var gridDatas = new List<ParametricsGridData>();

        for (int i = 0; i < ParametricsResult!.Count; i++)
        {
            NorrorelTranslateToken header
                = GetHeaderTokenForAxis(BestmixParametricsAxis.Zaxis.Name,
                                        ParametricsResult[i]
                                           .StepZaxis);

            NorrorelGridContext<ParametricsEquationResultRow> gridContext
                = CreateParametricsResultGridContext(i);

            gridDatas.Add(new(header, gridContext));
        }

        // Assigned once at the end, so bindings see the complete list in a single change.
        ParametricsResultGridData = gridDatas;
    }

    /// <param name="parametricsResultIndex"></param>
    /// <returns></returns>
    private NorrorelGridContext<ParametricsEquationResultRow>
        CreateParametricsResultGridContext(int parametricsResultIndex)
    {
        // Builds a grid whose first column shows each row's Y step and whose other columns are one
        // per X step, grouped under a Y band and an X band.
        var gridConfig = new NorrorelGridContext<ParametricsEquationResultRow>();

        NorrorelGridBand yaxisGridBand
            = new(GetHeaderTokenForAxis(BestmixParametricsAxis.Yaxis.Name))
            {
                AllowMoving = false
            };

        NorrorelGridBand xaxisGridBand
            = new(GetHeaderTokenForAxis(BestmixParametricsAxis.Xaxis.Name))
            {
                AllowMoving = false
            };

        // This band order places the Y band left of the X band. Moving is disabled on both bands
        // and fields so columns stay aligned with their axes.
        gridConfig.GridBands =
            [
                yaxisGridBand,
                xaxisGridBand
            ];

        // The Y field has an empty caption because its band already carries the Y axis header.
        NorrorelGridField y
            = gridConfig.AddFieldText(NorrorelTranslateToken.Empty,
                                      x => x.StepYaxis)
                        .WithIsSortable(false);

        y.Band         = yaxisGridBand;
        y.AllowMoving  = false;

        // Columns always come from the first row of the first result, whatever
        // parametricsResultIndex is, so all grids share one column layout. With no rows, only the
        // Y column is created.
        List<ParametricsEquationResultCell>? values = ParametricsResult.FirstOrDefault()
                                                                      ?.ParametricsEquationResultRowCollection
                                                                       .FirstOrDefault()
                                                                      ?.CellValues;
        if (values != null)
        {
            var index = 0;
            foreach (ParametricsEquationResultCell pt
                     in values)
            {
                // Each lambda captures its own copy. Capturing index directly would make every
                // column read the value index has after the loop ends.
                int tempIndex = index;

                // The caption is the X step in invariant culture, so 2.5 shows as 2.5 regardless
                // of UI locale. The value, data type, list values and decimals all come from the
                // cell's ParameterValue at that position.
                NorrorelGridField xValue
                    = gridConfig.AddFieldVariableType(BestmixToken.UiLabel_Parametrics.TokenName,
                                                      NorrorelTranslateToken
                                                         .FromText(pt.StepXaxis?.ToString(CultureInfo.InvariantCulture)),
                                                      x => x.CellValues[tempIndex]
                                                            .ParameterValue.VisualValue,
                                                      x => x.CellValues[tempIndex]
                                                            .ParameterValue
                                                            .DataType,
                                                      x => x.CellValues[tempIndex]
                                                            .ParameterValue
                                                            .ListValues,
                                                      x => x.CellValues[tempIndex]
                                                            .ParameterValue
                                                            .NumberOfDecimals)
                                     .WithIsSortable(false);

                xValue.Band        = xaxisGridBand;
                xValue.AllowMoving = false;

                index++;
            }
        }

        // The item source is evaluated lazily and reads ParametricsResult at that moment, so it
        // sees the current list rather than a snapshot.
        gridConfig.DynamicItems
            = () => ParametricsResult[parametricsResultIndex]
                   .ParametricsEquationResultRowCollection;

        return gridConfig;
    }

    /// <summary>
    ///   Get the outcome of the steps, helper function
    /// </summary>
    /// <param name="Yaxis"></param>
    /// <returns></returns>
    private List<double?>
        CalculateSteps(bool Yaxis)
    {
        // Walks from "from" toward "to" in steps of "step", counting both ends. For example, from
        // 0, step 2.5 and till 10 gives 0, 2.5, 5, 7.5 and 10. The steps are added in decimal
        // arithmetic, as ParametricsHelper.CalculateSteps does, so a step such as 0.1 reaches "to".
        Parametrics parametrics = Entity!;
        var result = new List<double?>();

        // get the right input to calculate the stepvalues
        double? from = Yaxis
                           ? parametrics
                               .VisualFromYaxis
                           : parametrics
                              .VisualFromXaxis;

        double? step = Yaxis
                           ? parametrics
                               .VisualStepYaxis
                           : parametrics
                              .VisualStepXaxis;

        double? to = Yaxis
                         ? parametrics
                             .VisualTillYaxis
                         : parametrics
                            .VisualTillXaxis;

        // calculate and add the steps
        result.Add(from);

        // The first value is added before any comparison, so the result always holds at least
        // from. For example, from 0, step 5 and till 3 yields only 0. With a step of 0 or null, or
        // a null from, neither loop runs and the list is just that first value.
        from = (double?)((decimal?)from + (decimal?)step);

        // step is positive
        if (step > 0 && from <= to)

            while (from <= to)
            {
                result.Add(from);

                from = (double?)((decimal?)from + (decimal?)step);
            }

        // step is negative
        if (step < 0 && from >= to)

            while (from >= to)
            {
                // For example, from 10, step -5 and till 0: this loop adds 5 and then 0, giving
                // 10, 5, 0.
                result.Add(from);

                from = (double?)((decimal?)from + (decimal?)step);
            }

        return result;
    }

    /// <summary>
    ///   Header token for the UM's
    /// </summary>
    /// <param name="axisName">
    ///   <see cref="BestmixParametricsAxis.Xaxis" /><br />
    ///   <see cref="BestmixParametricsAxis.Yaxis" /> <br />
    ///   <see cref="BestmixParametricsAxis.Zaxis" /> <br />
    /// </param>
    /// <param name="stepZaxis"></param>
    /// <returns></returns>
    private NorrorelTranslateToken
        GetHeaderTokenForAxis(string axisName,
                              double? stepZaxis = null)
    {
        // Stays Empty when the axis name matches none of the three axes or when no branch for that
        // axis applies.
        NorrorelTranslateToken columnHeader = NorrorelTranslateToken.Empty;

        // check for yaxis
        if (axisName == BestmixParametricsAxis.Yaxis.Name)
        {
            // Per axis, price takes precedence over nutrient, and parameter is the fallback used
            // only when neither ingredient-based branch matches. A nutrient selection gives the
            // ingredient, then the nutrient with its analysis base in parentheses, then the unit
            // in parentheses.
            if (Entity.IngredientIdYaxis.HasValue
                && Entity.ParametricsIngredientByNameYaxis == BestmixParametricsIngredientBy.Price.Name)
                columnHeader
                    = NorrorelTranslateToken
                       .FromText(Entity.IngredientYaxis
                                      .DescriptionOrNoDescription
                                + " ("
                                + Entity.IngredientPricePostfixYaxis
                                       .TokenTranslatedValue
                                + ")");
            else if (Entity.NutrientIdYaxis.HasValue
                     && Entity.ParametricsIngredientByNameYaxis == BestmixParametricsIngredientBy.Nutrient.Name)
                columnHeader
                    = NorrorelTranslateToken
                       .FromText(
                                 $"{Entity.IngredientYaxis.DescriptionOrNoDescription} ({Entity.NutrientYaxis.DescriptionOrNoDescription} {Entity.AnalysisBaseYaxis.TranslateToken.TokenTranslatedValue})"
                               + " ("
                               + Entity.NutrientUnitPostfixYaxis.TokenTranslatedValue
                               + ")");
            else if (Entity.ParameterIdYaxis.HasValue)
                columnHeader
                    = NorrorelTranslateToken
                       .FromText(Entity.ParameterYaxis
                                      .DescriptionOrNoDescription
                                + " ("
                                + Entity.ParameterUnitPostfixYaxis
                                       .TokenTranslatedValue
                                + ")");
        }
        else if (axisName == BestmixParametricsAxis.Xaxis.Name)
        {
            // Same precedence and text shapes as the Y axis, read from the X-axis properties.
            if (Entity.IngredientIdXaxis.HasValue
                && Entity.ParametricsIngredientByNameXaxis == BestmixParametricsIngredientBy.Price.Name)
                columnHeader
                    = NorrorelTranslateToken
                       .FromText(Entity.IngredientXaxis
                                      .DescriptionOrNoDescription
                                + " ("
                                + Entity.IngredientPricePostfixXaxis
                                       .TokenTranslatedValue
                                + ")");
            else if (Entity.NutrientIdXaxis.HasValue
                     && Entity.ParametricsIngredientByNameXaxis == BestmixParametricsIngredientBy.Nutrient.Name)
                columnHeader
                    = NorrorelTranslateToken
                       .FromText(
                                 $"{Entity.IngredientXaxis.DescriptionOrNoDescription} ({Entity.NutrientXaxis.DescriptionOrNoDescription} {Entity.AnalysisBaseXaxis.TranslateToken.TokenTranslatedValue}) ({Entity.NutrientUnitPostfixXaxis.TokenTranslatedValue})");
            else if (Entity.ParameterIdXaxis.HasValue)
                columnHeader
                    = NorrorelTranslateToken
                       .FromText(Entity.ParameterXaxis
                                      .DescriptionOrNoDescription
                                + " ("
                                + Entity.ParameterUnitPostfixXaxis
                                       .TokenTranslatedValue
                                + ")");
        }
        else if (axisName == BestmixParametricsAxis.Zaxis.Name)
        {
            // Z headers insert the step value formatted with F2 before the unit, so a step of 1.5
            // shows as 1.50. A null step formats as empty text.
            if (Entity.IngredientIdZaxis.HasValue
                && Entity.ParametricsIngredientByNameZaxis == BestmixParametricsIngredientBy.Price.Name)
                columnHeader
                    = NorrorelTranslateToken
                       .FromText(
                                 $"{Entity.IngredientZaxis.DescriptionOrNoDescription} ({stepZaxis:F2} {Entity.IngredientPricePostfixZaxis.TokenTranslatedValue})");
            else if (Entity.NutrientIdZaxis.HasValue
                     && Entity.ParametricsIngredientByNameZaxis == BestmixParametricsIngredientBy.Nutrient.Name)
                columnHeader
                    = NorrorelTranslateToken
                       .FromText(
                                 $"{Entity.IngredientZaxis.DescriptionOrNoDescription} ({Entity.NutrientZaxis.DescriptionOrNoDescription} {Entity.AnalysisBaseZaxis.TranslateToken.TokenTranslatedValue}) ({stepZaxis:F2} {Entity.NutrientUnitPostfixZaxis.TokenTranslatedValue}"
                               + ")");
            else if (Entity.ParameterIdZaxis.HasValue)
                columnHeader
                    = NorrorelTranslateToken
                       .FromText(
                                 $"{Entity.ParameterZaxis.DescriptionOrNoDescription} ({stepZaxis:F2} {Entity.ParameterUnitPostfixZaxis.TokenTranslatedValue})");
        }

        return columnHeader;
    }

    /// <summary>
    ///   Overriding enables us to do a last-minute sanity check.
    /// </summary>
    /// <returns></returns>
    public override async System.Threading.Tasks.Task<bool>
        EvaluatePage()
    {
        // Clears earlier errors and always returns true, so this page never reports a failure.
        Errors.Clear();

        await System.Threading.Tasks.Task.CompletedTask;

        return true;
    }
}
