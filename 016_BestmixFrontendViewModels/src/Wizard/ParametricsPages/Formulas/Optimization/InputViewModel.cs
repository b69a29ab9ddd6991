/*
 * Runs a wizard page where the user enters a from/till/step range for a parametric optimization of
 * a formula, for either a composition target or an analysis target held in a shared state object.
 * OnInitialized reads user settings, builds the working data set, the target label, the starting
 * From value and a form with three numeric fields bound to this view model. Each field edit
 * re-checks a soft limit of 20 steps and marks the shared state as changed. Moving forward
 * validates the range and, when there are pending changes, stores the range in the shared state,
 * runs the optimization shared function and stores its deserialized rows. EvaluatePage reports
 * whether the last run succeeded.
 */
using System;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Parametrics;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Wizard.ParametricsPages.Formulas.Optimization;

public class InputViewModel : WizardPageViewModelBase
{
    private readonly NorrorelTranslateToken _displayToken;
    private readonly SharedOptimizationParametrics _sharedState;
    /// <summary>
    /// Created in OnInitialized; GetTargetDisplayValue reads its currency and price weight unit, so
    /// it must exist before that call.
    /// </summary>
    private WorkingDataSet _wds;
    /// <summary>
    /// OnLeave skips validation and optimization until this is set, because Validate dereferences
    /// InputFormContext, which only OnInitialized creates.
    /// </summary>
    private bool _isInitialized;
    private bool _stepIsRequired;
    private bool _automaticRunEvaluationEquation;
    private bool _automaticRunFinancialEquation;
    /// <summary>
    /// Outcome of the last optimization run; it keeps its value when the user leaves forward again
    /// with no pending changes.
    /// </summary>
    private bool _optimized;
    public override NorrorelTranslateToken DisplayToken => _displayToken;

    public InputViewModel(
        SharedOptimizationParametrics sharedState)
    {
        // Throws before any field is set, so every other member can dereference _sharedState
        // without a null check.
        if (sharedState == null) throw new ArgumentNullException();
        _sharedState = sharedState;

        _displayToken = BestmixToken.UiLabel_Input;
        Header = BestmixToken.UiLabel_Parametrics_DefineStepsToSimulate;
    }

    private INorrorelFormContext<InputViewModel> _inputFormContext;
    public INorrorelFormContext<InputViewModel> InputFormContext
    {
        get => _inputFormContext;
        private set
        {
            if (Equals(_inputFormContext, value))
            {
                return;
            }
            _inputFormContext = value;
            OnPropertyChanged();
        }
    }

    private NorrorelTranslateToken _targetDisplayValue;
    public NorrorelTranslateToken TargetDisplayValue
    {
        get => _targetDisplayValue;
        private set
        {
            if (Equals(_targetDisplayValue, value))
            {
                return;
            }
            _targetDisplayValue = value;
            OnPropertyChanged();
        }
    }

    private double? _from;
    public double? From
    {
        get => _from;
        set
        {
            if (Equals(_from, value))
            {
                return;
            }
            _from = value;
            OnPropertyChanged();
        }
    }

    private double? _till;
    public double? Till
    {
        get => _till;
        set
        {
            if (Equals(_till, value))
            {
                return;
            }
            _till = value;
            OnPropertyChanged();
        }
    }

    private double? _step;
    public double? Step
    {
        get => _step;
        set
        {
            if (Equals(_step, value))
            {
                return;
            }
            _step = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The order matters: _wds must exist before the target label is built, and TargetDisplayValue
    /// and _stepIsRequired must be set before CreateFormContext reads them. From is prefilled from
    /// the selected grid value, while Till and Step start empty.
    /// </summary>
    public override Task OnInitialized()
    {
        ApplyUserSettings();

        _wds = new WorkingDataSet(ClientContext);
        TargetDisplayValue = GetTargetDisplayValue();
        From = _sharedState.SelectedGridFieldValue;
        _stepIsRequired = GetStepIsRequired();
        InputFormContext = CreateFormContext();

        _isInitialized = true;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Builds the label shown above the fields. A material price composition target yields
    /// "&lt;target&gt; (&lt;currency&gt; / &lt;price weight unit&gt;)", any other composition
    /// target yields only the target text, and an analysis target yields "&lt;target&gt;
    /// (&lt;unit&gt; - &lt;value type&gt;)". Any other shared state subtype throws.
    /// </summary>
    private NorrorelTranslateToken GetTargetDisplayValue()
    {
        string value;
        switch (_sharedState)
        {
            case SharedCompositionParametrics compositionParametrics:
                value = compositionParametrics.ParametricsTarget.Name ==
                        BestmixFormulaParametricsTarget.MaterialPrice.Name
                    ? $"{compositionParametrics.ParametricsTarget.TranslateToken.TokenTranslatedValue} ({_wds.Currency.DescriptionOrNoDescription} / {_wds.PriceWeightUnit.DescriptionOrNoDescription})"
                    : compositionParametrics.ParametricsTarget.TranslateToken.TokenTranslatedValue;
                break;
            case SharedAnalysisParametrics analysisParametrics:
                value =
                    $"{analysisParametrics.ParametricsTarget.TranslateToken.TokenTranslatedValue} ({analysisParametrics.Unit.DescriptionOrNoDescription} - {analysisParametrics.NutrientValueType.DisplayToken.TokenTranslatedValue})";
                break;
            default:
                throw new NotImplementedException($"{nameof(SharedOptimizationParametrics)} {_sharedState.GetType()}");
        }

        return value.AsToken();
    }

    /// <summary>
    /// Step is optional only for a composition target whose target is material price; every
    /// analysis target and every other composition target makes it required.
    /// </summary>
    private bool GetStepIsRequired()
    {
        return _sharedState is not SharedCompositionParametrics compositionParametrics ||
               compositionParametrics.ParametricsTarget != BestmixFormulaParametricsTarget.MaterialPrice;
    }

    /// <summary>
    /// Each flag is read from the recipe key when the formula is a Recipe, otherwise from the
    /// ration key. A null deserialized value falls back to true. Both flags are passed unchanged to
    /// Optimize.
    /// </summary>
    private void ApplyUserSettings()
    {
        _automaticRunEvaluationEquation =                   UserSettingsService.Data.GetValueForKey(                  _sharedState.Formula is Recipe
                                    ? UserSettingKey.UserSettingsRecipe_AutomaticEvaluationEquation.Name
                                    : UserSettingKey.UserSettingsRation_AutomaticEvaluationEquation.Name)
                                .FromJson<bool?>() ??
                            true;

        _automaticRunFinancialEquation =                   UserSettingsService.Data.GetValueForKey(                  _sharedState.Formula is Recipe
                                    ? UserSettingKey.UserSettingsRecipe_AutomaticFinancialEquation.Name
                                    : UserSettingKey.UserSettingsRation_AutomaticFinancialEquation.Name)
                                .FromJson<bool?>() ??
                            true;

    }

    /// <summary>
    /// All three numeric fields share the same width and number of decimals. Each edit routes to
    /// OnValueUpdated together with its own field token, so that one handler can tell the fields
    /// apart.
    /// </summary>
    private INorrorelFormContext<InputViewModel> CreateFormContext()
    {
        var formContext = new NorrorelFormContext<InputViewModel>();
        const DisplayWidth defaultDisplayWidth = DisplayWidth.Label_150;

        var numberOfDecimals = GetNumberOfDecimals();

        formContext.AddFieldLabel(TargetDisplayValue);

        var fromField = formContext.AddFieldNumeric(BestmixToken.Field_From, (_) => _.From, defaultDisplayWidth,
                onFieldUserEdited: x => OnValueUpdated(BestmixToken.Field_From, x))
            .WithNumberOfDecimals(numberOfDecimals)
            .WithIsRequired(true);

        formContext.AddFieldNumeric(BestmixToken.Field_Till, (_) => _.Till, defaultDisplayWidth,
                onFieldUserEdited: x => OnValueUpdated(BestmixToken.Field_Till, x))
            .WithNumberOfDecimals(numberOfDecimals)
            .WithIsRequired(true);

        formContext.AddFieldNumeric(BestmixToken.Field_Step, (_) => _.Step, defaultDisplayWidth,
                onFieldUserEdited: x => OnValueUpdated(BestmixToken.Field_Step, x))
            .WithNumberOfDecimals(numberOfDecimals)
            .WithIsRequired(_stepIsRequired);

        formContext.SetDefaultFocus(fromField);

        formContext.Entity = this;
        // Keeps validation active, so CalculateValidity in Validate enforces the required flags
        // set above.
        formContext.NoValidationRequired = false;
        return formContext;
    }

    /// <summary>
    /// Composition targets take their precision from settings, and analysis targets use the
    /// precision carried on the shared state.
    /// </summary>
    private int? GetNumberOfDecimals()
    {
        switch (_sharedState)
        {
            case SharedCompositionParametrics:
                return GetCompositionNumberOfDecimals();
            case SharedAnalysisParametrics analysisParametrics:
                return analysisParametrics.NumberOfDecimals;
            default:
                throw new NotImplementedException($"{nameof(SharedOptimizationParametrics)} {_sharedState.GetType()}");
        }
    }

    /// <summary>
    /// For material price, the general price decimals setting is used, or 2 when it is unset. Every
    /// other composition target shows 4 decimals.
    /// </summary>
    private int? GetCompositionNumberOfDecimals()
    {
        return _sharedState.ParametricsTarget.Name == BestmixFormulaParametricsTarget.MaterialPrice.Name
            ? UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name)
                ?.FromJson<int>() ?? 2
            : 4;
    }

    /// <summary>
    /// The callback receives the edited value in arg and does not rely on the bound property, so
    /// that value is substituted into a local copy of the field named by the token. For example,
    /// with From 0 and Till 10 and Step edited to a value, the count is computed from these three
    /// locals, and a warning appears if it exceeds 20. The warning does not block navigation.
    /// </summary>
    private async Task OnValueUpdated(NorrorelTranslateToken value, double? arg)
    {
        // Earlier warnings are hidden and cleared first, so correcting a value removes a stale
        // warning.
        await Wizard.HideWarnings();
        Warnings.Clear();

        var from = From;
        var till = Till;
        var step = Step;

        if (value.Name == BestmixToken.Field_From.Name)
        {
            from = arg;
        }
        else if (value.Name == BestmixToken.Field_Till.Name)
        {
            till = arg;
        }
        else if (value.Name == BestmixToken.Field_Step.Name)
        {
            step = arg;
        }

        // The count is only computed when all three values are present and the step is not within
        // 0.00001 of zero. A zero step is left for Validate to reject.
        if (from != null && till != null && step != null && (Math.Abs((double)step - 0) > 0.00001))
        {
            var nrOfSteps = FromTillStep.CalculateNumberOfSteps((double)from, (double)till, step);
            const int maximumNumberOfSteps = 20;
            if (nrOfSteps > maximumNumberOfSteps)
            {
                Warnings.Add(BestmixToken.ErrMsg_MoreThan20);
                await Wizard.ShowWarnings();
            }
        }

        // Set on every edit, even one that raised a warning, so that the next forward leave reruns
        // the optimization.
        _sharedState.HasPendingChanges = true;
    }

    /// <summary>
    /// The page counts as complete only after a successful optimization.
    /// </summary>
    public override Task<bool> EvaluatePage()
    {
        return Task.FromResult(_optimized);
    }

    /// <summary>
    /// Leaving backward skips all checks. A valid page with no pending changes keeps the earlier
    /// result and rows. An invalid page clears _optimized but leaves any earlier rows in the shared
    /// state, and a failed run also leaves the rows untouched.
    /// </summary>
    public override async Task<bool> OnLeave(WizardPageDirection direction)
    {
        if (direction == WizardPageDirection.Forward && _isInitialized)
        {
            var valid = Validate();
            if (valid && _sharedState.HasPendingChanges)
            {
                // This must be stored before Optimize runs, because Optimize reads FromTillStep
                // back from the shared state when it builds its argument.
                _sharedState.FromTillStep = new FromTillStep(From, Till, Step);
                var result = await Optimize();
                _optimized = result.Success;
                if (_optimized)
                {
                    _sharedState.OptimizationParametricsRows = result.Result.Json.FromJson<FormulaOptimizationParametricsResult>();
                }
            }
            else if (!valid)
            {
                _optimized = false;
            }
        }

        return await base.OnLeave(direction);
    }

    /// <summary>
    /// Form validity is checked first, which includes the required fields, so the casts of From and
    /// Till further down only run once both hold values. After that only the first failing range
    /// rule is reported, in this order: zero step, more than 100 steps, From above Till, negative
    /// step. For example, From 10, Till 5, Step 1 fails with the From-greater-than-Till message
    /// unless the count check fails first.
    /// </summary>
    private bool Validate()
    {
        var result = true;
        Errors.Clear();

        InputFormContext.CalculateValidity(validateRequired: true);

        if (!InputFormContext.IsValid)
        {
            result = false;
            Errors.Add(NorrorelTranslateToken.MsgBox_SaveFailedNoValidState);
        }
        else
        {
            if (Step != null && Math.Abs((double)Step - 0) < 0.00001)
            {
                result = false;
                Errors.Add(BestmixToken.ErrMsg_StepIs0);
            }
            else
            {
                // Step may be null when it is not required; a null count is treated as 0, so it
                // passes the 100 limit. This 100 limit is the hard bound, while 20 only produces a
                // warning.
                var numberOfSteps = FromTillStep.CalculateNumberOfSteps((double)From, (double)Till, Step);
                if ((numberOfSteps ?? 0) > 100)
                {
                    result = false;
                    Errors.Add(BestmixToken.ErrMsg_StepExceeds100);
                }
                else if (From > Till)
                {
                    result = false;
                    Errors.Add(BestmixToken.ErrMsg_FromValueGreaterThanTill);
                }
                else if (Step < 0)
                {
                    result = false;
                    Errors.Add(BestmixToken.ErrMsg_StepIsNegative);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Builds the argument for the shared state subtype. Composition passes the material, the
    /// parent formula, the target, the range and the concentrate flag. Analysis passes the formula
    /// id, the nutrient id, the value type name, the decimals, the target and the range. Both pass
    /// the two automatic-run flags.
    /// </summary>
    private async Task<FunctionResponse> Optimize()
    {
        FormulaOptimizationParametricsArg arg;
        switch (_sharedState)
        {
            case SharedCompositionParametrics compositionParametrics:
                arg = new FormulaOptimizationParametricsArg(
                    compositionParametrics.MaterialTypedId,
                    compositionParametrics.ParentFormulaTypedId,
                    compositionParametrics.ParametricsTarget,
                    compositionParametrics.FromTillStep,
                    compositionParametrics.IsConcentrate,
                    _automaticRunEvaluationEquation,
                    _automaticRunFinancialEquation);
                break;
            case SharedAnalysisParametrics analysisParametrics:
                arg = new FormulaOptimizationParametricsArg(
                    analysisParametrics.Formula.GetTypedId(),
                    analysisParametrics.NutrientId,
                    analysisParametrics.NutrientValueType.Name,
                    analysisParametrics.NumberOfDecimals,
                    analysisParametrics.ParametricsTarget, 
                    analysisParametrics.FromTillStep,
                    _automaticRunEvaluationEquation,
                    _automaticRunFinancialEquation);
                break;
            default:
                throw new NotImplementedException($"{nameof(SharedOptimizationParametrics)} {_sharedState.GetType()}");
        }

        // The argument is sent as JSON against the shared formula, and OnLeave deserializes the
        // returned JSON into the result rows.
        var result =
            await ExecuteSharedFunction<Formula>(SharedFunction.FormulaOptimizeParametrics, _sharedState.Formula,
                new FunctionArgument().WithJsonObject(arg));
        return result;
    }
}
