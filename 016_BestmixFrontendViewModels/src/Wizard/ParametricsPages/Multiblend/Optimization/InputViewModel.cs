/*
 * Collects a from/till/step range for one optimization parametrics target, plus an optional second
 * ingredient with its own from/till, and runs the multiblend optimization parametrics function
 * when the user moves forward in the wizard. OnInitialized seeds From from the injected shared
 * state and builds the form. Every user edit goes through OnValueUpdated, which shows a warning
 * for large step counts and marks the shared state as having pending changes. On a forward leave,
 * Validate checks the form and the range rules. If changes are pending, the range is stored on the
 * shared state, Optimize runs and the result is kept there. EvaluatePage then reports whether that
 * optimization succeeded.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Parametrics;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Wizard.ParametricsPages.Multiblend.Optimization;

public class InputViewModel : WizardPageViewModelBase, IHasEntity
{
    private readonly NorrorelTranslateToken _displayToken = BestmixToken.UiLabel_Input;
    /// <summary>
    /// Supplies the target, decimal settings and step requirement, and receives the entered
    /// FromTillStep, the pending and rebuild flags and the optimization result. The constructor
    /// rejects null.
    /// </summary>
    private readonly SharedBlendOptimizationParametrics _sharedState;

    /// <summary>
    /// Set only after InputFormContext exists, so OnLeave never calls Validate, which dereferences
    /// the form context, before initialization has finished.
    /// </summary>
    private bool _isInitialized = false;
    /// <summary>
    /// Outcome of the last Optimize call, returned by EvaluatePage. An invalid forward leave resets
    /// it to false, while a valid leave with no pending changes keeps the previous value.
    /// </summary>
    private bool _optimized = false;

    private INorrorelFormContext<InputViewModel> _inputFormContext;
    private double? _from;
    private double? _till;
    private double? _step;
    private int? _secondIngredientId;
    private double? _secondIngredientFrom;
    private double? _secondIngredientTill;

    public InputViewModel(SharedBlendOptimizationParametrics sharedState)
    {
        _sharedState = sharedState ?? throw new ArgumentNullException();
        Header = BestmixToken.UiLabel_Parametrics_DefineStepsToSimulate;
    }

    public override NorrorelTranslateToken DisplayToken => _displayToken;

    public INorrorelFormContext<InputViewModel> InputFormContext
    {
        get => _inputFormContext;
        private set
        {
            if (Equals(_inputFormContext, value)) return;

            _inputFormContext = value;
            OnPropertyChanged(nameof(InputFormContext));
        }
    }

    public double? From
    {
        get => _from;
        set
        {
            if (_from == value) return;

            _from = value;
            OnPropertyChanged(nameof(From));
        }
    }

    public double? Till
    {
        get => _till;
        set
        {
            if (_till == value) return;

            _till = value;
            OnPropertyChanged(nameof(Till));
        }
    }

    public double? Step
    {
        get => _step;
        set
        {
            if (_step == value) return;

            _step = value;
            OnPropertyChanged(nameof(Step));
        }
    }

    public int? SecondIngredientId
    {
        get => _secondIngredientId;
        set
        {
            // Besides its own change, this raises notifications for the computed properties that
            // depend on the id, so the dynamic visible and required rules and the lookup display
            // re-evaluate. Clearing the id also clears the second range, so stale bounds are not
            // copied into FromTillStep.
            if (_secondIngredientId == value) return;

            _secondIngredientId = value;
            OnPropertyChanged(nameof(HasSecondIngredient));
            OnPropertyChanged(nameof(StepIsRequired));
            OnPropertyChanged(nameof(SecondIngredient));
            OnPropertyChanged(nameof(SecondIngredientId));

            if (!_secondIngredientId.HasValue)
            {
                SecondIngredientTill = null;
                SecondIngredientFrom = null;
            }
        }
    }

    [JsonIgnore]
    public bool HasSecondIngredient => SecondIngredientId.HasValue;

    /// <summary>
    /// With no id selected, the cache lookup is made with id 0.
    /// </summary>
    [JsonIgnore] public ListIngredient SecondIngredient => ApiClient.ListObjectCache.Get<ListIngredient>(SecondIngredientId ?? 0);

    public double? SecondIngredientFrom
    {
        get => _secondIngredientFrom;
        set
        {
            if (_secondIngredientFrom == value) return;

            _secondIngredientFrom = value;
            OnPropertyChanged(nameof(SecondIngredientFrom));
        }
    }

    public double? SecondIngredientTill
    {
        get => _secondIngredientTill;
        set
        {
            if (_secondIngredientTill == value) return;

            _secondIngredientTill = value;
            OnPropertyChanged(nameof(SecondIngredientTill));
        }
    }

    /// <summary>
    /// Step becomes mandatory when the shared state demands it or when a second ingredient is
    /// chosen. The step field reads this through WithDynamicIsRequired.
    /// </summary>
    public bool StepIsRequired => _sharedState.IsStepRequired || HasSecondIngredient;

    /// <summary>
    /// Satisfies IHasEntity without a domain object. IsNewlyCreatedEntity is always false, and its
    /// setter changes no state; assigning true only raises a change notification.
    /// </summary>
    public IDomainObject Entity => null;

    public bool IsNewlyCreatedEntity
    {
        get => false;
        set
        {
            if (IsNewlyCreatedEntity == value) return;

            OnPropertyChanged(nameof(IsNewlyCreatedEntity));
        }
    }

    public override async Task OnInitialized()
    {
        // Seeded before the form is built so the From field opens with the shared current value.
        // Till and Step start null.
        From = _sharedState.CurrentValue;
        InputFormContext = await CreateFormContext();

        _isInitialized = true;

        await base.OnInitialized();
    }

    private async Task<INorrorelFormContext<InputViewModel>> CreateFormContext()
    {
        var formContext = new NorrorelFormContext<InputViewModel>();
        // Computed once and applied to every numeric field. An unsupported target throws here,
        // which aborts initialization.
        var numberOfDecimals = GetNumberOfDecimals();

        formContext.AddFieldLabel(_sharedState.TargetDisplayToken);

        // Each main field passes its own token, so OnValueUpdated can put the freshly edited value
        // in place of that property's current value when counting steps.
        var focusedField = formContext.AddFieldNumeric(BestmixToken.Field_From, x => x.From, DisplayWidth.Auto, onFieldUserEdited: x =>
        {
            return OnValueUpdated(BestmixToken.Field_From, x);
        }).WithNumberOfDecimals(numberOfDecimals).WithIsRequired();

        formContext.AddFieldNumeric(BestmixToken.Field_Till, x => x.Till, DisplayWidth.Auto, onFieldUserEdited: x =>
        {
            return OnValueUpdated(BestmixToken.Field_Till, x);
        }).WithNumberOfDecimals(numberOfDecimals).WithIsRequired();

        var stepField = formContext.AddFieldNumeric(BestmixToken.Field_Step, x => x.Step, DisplayWidth.Auto, onFieldUserEdited: x =>
        {
            return OnValueUpdated(BestmixToken.Field_Step, x);
        }).WithNumberOfDecimals(numberOfDecimals)
            .WithDynamicIsRequired(() => StepIsRequired);

        // The information icon explaining the mandatory step is attached only when the column
        // header is not one of the valid headers without prices.
        if (!RecipeMultiblendShowOptimizationParametricsWizardArg.ValidColumnHeaderNamesWithoutPrices.Contains(_sharedState.ColumnHeaderToken.Name))
        {
            stepField.WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(BestmixImage.OptimizationParametrics, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.MsgBox_OptimizationParametrics), BestmixToken.MsgBox_Multiblend_OptimizationParametrics_ManditoryStep_InfoIconMsg, this));
        }

        // The second-ingredient section appears only when the shared state lists other materials.
        // Those ids go into a hash set so the full ingredient list can be filtered by typed id
        // cheaply.
        if (_sharedState.OtherMaterialTypedIds is not null)
        {
            var otherMaterialTypedIdsHash = _sharedState.OtherMaterialTypedIds.ToHashSet();

            var ingredients = (await ApiClient.GetListObjects<ListIngredient>()).Where(x => otherMaterialTypedIdsHash.Contains(x.GetTypedId())).ToList();

            formContext.AddFieldLabel(NorrorelTranslateToken.Empty);
            formContext.AddFieldLabel(BestmixToken.Field_2ndIngredient);

            // A new selection updates SecondIngredientId, including null when cleared, then calls
            // OnValueUpdated with a null token. That skips the step-count warning but still marks
            // changes as pending.
            formContext.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_Ingredient, x => x.SecondIngredient, ingredients,
                additionalOnSelectItemChanged: async x =>
                {
                    SecondIngredientId = x?.Id;
                    await OnValueUpdated(null, null); //recalculate
                }).WithDisplayWidth(DisplayWidth.Width300L1);
            // The second-ingredient bounds also pass a null token, so editing them only clears
            // warnings and marks changes as pending. They are visible and required only while an
            // ingredient is selected.
            formContext.AddFieldNumeric(BestmixToken.Field_From, x => x.SecondIngredientFrom, DisplayWidth.Auto, onFieldUserEdited: x => OnValueUpdated(null, x))
               .WithNumberOfDecimals(numberOfDecimals)
               .WithDynamicIsVisible(() => HasSecondIngredient)
               .WithDynamicIsRequired(() => HasSecondIngredient);

            formContext.AddFieldNumeric(BestmixToken.Field_Till, x => x.SecondIngredientTill, DisplayWidth.Auto, onFieldUserEdited: x => OnValueUpdated(null, x))
                .WithNumberOfDecimals(numberOfDecimals)
                .WithDynamicIsVisible(() => HasSecondIngredient)
                .WithDynamicIsRequired(() => HasSecondIngredient);
        }

        formContext.SetDefaultFocus(focusedField);

        formContext.Entity = this;
        formContext.NoValidationRequired = false;

        return formContext;
    }

    /// <summary>
    /// Maps the target name to a decimal count. Price targets use the user's price-decimals
    /// setting, defaulting to 2. Material limits use the composition-decimals setting, defaulting
    /// to 4; stored values are JSON-deserialized to int. Nutrient targets cast the shared state to
    /// the nutrients-constraints type and use its NumberOfDecimals. Any other name throws
    /// NotImplementedException.
    /// </summary>
    private int? GetNumberOfDecimals()
    {
        switch (_sharedState.ParametricsTargetName)
        {
            case nameof(BestmixMultiblendParametricsTarget.GlobalMarketPrice):
            case nameof(BestmixMultiblendParametricsTarget.GlobalStockPrice):
            case nameof(BestmixMultiblendParametricsTarget.GlobalContractStockPrice):
                var storedSetting = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name);

                return storedSetting == null ? 2 : storedSetting.FromJson<int>();

            case nameof(BestmixMultiblendParametricsTarget.GlobalMarketMaterialMinimum):
            case nameof(BestmixMultiblendParametricsTarget.GlobalMarketMaterialMaximum):
            case nameof(BestmixMultiblendParametricsTarget.GlobalStockMaterialMinimum):
            case nameof(BestmixMultiblendParametricsTarget.GlobalStockMaterialMaximum):
            case nameof(BestmixMultiblendParametricsTarget.GlobalContractStockMaterialMinimum):
            case nameof(BestmixMultiblendParametricsTarget.GlobalContractStockMaterialMaximum):
            case nameof(BestmixMultiblendParametricsTarget.GlobalConsumptionMaterialMinimum):
            case nameof(BestmixMultiblendParametricsTarget.GlobalConsumptionMaterialMaximum):
            case nameof(BestmixMultiblendParametricsTarget.LocalConsolidatedMaterialMinimum):
            case nameof(BestmixMultiblendParametricsTarget.LocalConsolidatedMaterialMaximum):
            case nameof(BestmixMultiblendParametricsTarget.GlobalConsolidatedMaterialMinimum):
            case nameof(BestmixMultiblendParametricsTarget.GlobalConsolidatedMaterialMaximum):
            case nameof(BestmixMultiblendParametricsTarget.LocalMaterialMinimum):
            case nameof(BestmixMultiblendParametricsTarget.LocalMaterialMaximum):
            case nameof(BestmixMultiblendParametricsTarget.LocalMaterialLowerLimit):
            case nameof(BestmixMultiblendParametricsTarget.LocalMaterialUpperLimit):
            case nameof(BestmixMultiblendParametricsTarget.LocalConsolidatedMaterialLowerLimit):
            case nameof(BestmixMultiblendParametricsTarget.LocalConsolidatedMaterialUpperLimit):
                storedSetting = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name);

                return storedSetting == null ? 4 : storedSetting.FromJson<int>();

            case nameof(BestmixMultiblendParametricsTarget.LocalNutrientMinimum):
            case nameof(BestmixMultiblendParametricsTarget.LocalNutrientMaximum):
            case nameof(BestmixMultiblendParametricsTarget.LocalNutrientLowerLimit):
            case nameof(BestmixMultiblendParametricsTarget.LocalNutrientUpperLimit):
                var sharedStateNutrients = (SharedLocalBlendOptimizationParametricsNutrientsConstraints)_sharedState;

                return sharedStateNutrients.NumberOfDecimals;
            default:
                throw new NotImplementedException($"BestmixMultiblendParametricsTarget {_sharedState.ParametricsTargetName}");
        }
    }

    /// <summary>
    /// Warnings are cleared on every call, so only the latest edit's warning is shown. The step
    /// count is checked only when a main field was edited and all three values are present with the
    /// step not within 0.00001 of zero. A zero step is instead rejected by Validate when leaving
    /// the page.
    /// </summary>
    private async Task OnValueUpdated(NorrorelTranslateToken? value, double? arg)
    {
        await Wizard.HideWarnings();
        Warnings.Clear();

        if (value != null)
        {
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

            if (from != null && till != null && step != null && Math.Abs((double)step - 0) > 0.00001)
            {
                var numberOfSteps = FromTillStep.CalculateNumberOfSteps((double)from, (double)till, (double)step);

                // More than 20 steps only warns. Validate rejects counts above 100.
                if (numberOfSteps > 20)
                {
                    Warnings.Add(BestmixToken.ErrMsg_MoreThan20);
                }
            }
        }

        if (Warnings.Count > 0)
        {
            await Wizard.ShowWarnings();
        }

        // Set on every edit, even one that raised a warning, so the next forward leave runs the
        // optimization again and the results grid is rebuilt.
        _sharedState.HasPendingChanges = true;
        _sharedState.ForceRebuildResultsGrid = true;
    }

    public override Task<bool> EvaluatePage()
    {
        return Task.FromResult(_optimized);
    }

    public override async Task<bool> OnLeave(WizardPageDirection direction)
    {
        // Validation and optimization happen only on forward navigation after initialization.
        // Other leaves go straight to the base implementation.
        if (direction == WizardPageDirection.Forwards && _isInitialized)
        {
            var isValid = Validate();

            if (isValid)
            {
                // Without pending changes, neither FromTillStep nor the stored result is touched,
                // so the earlier optimization outcome stands.
                if (_sharedState.HasPendingChanges)
                {
                    // Stored on the shared state before Optimize builds its argument from that
                    // shared state.
                    _sharedState.FromTillStep = new FromTillStep(From, Till, Step, SecondIngredientId, SecondIngredientFrom, SecondIngredientTill);

                    var optimizeResponse = await Optimize();

                    // On failure the previous OptimizationParametricsResult stays on the shared
                    // state, and EvaluatePage returns false. HasPendingChanges is not reset here.
                    _optimized = optimizeResponse.Success;

                    if (_optimized)
                    {
                        _sharedState.OptimizationParametricsResult = (RecipeMultiblendOptimizationParametricsResult)optimizeResponse.Result.PassThroughObject;
                    }
                }
            }
            else
            {
                _optimized = false;
            }
        }

        return await base.OnLeave(direction);
    }

    /// <summary>
    /// Rules are checked in order and only the first failure is reported. Form validity comes first
    /// and enforces the required From and Till, which is why From.Value and Till.Value are read
    /// without checks. For example, From 10, Till 5, Step 1 passes the zero-step rule and, if the
    /// step count stays at or below 100, fails with FromValueGreaterThanTill.
    /// </summary>
    private bool Validate()
    {
        var isValid = true;
        Errors.Clear();

        InputFormContext.CalculateValidity();

        if (!InputFormContext.IsValid)
        {
            isValid = false;
            Errors.Add(NorrorelTranslateToken.MsgBox_SaveFailedNoValidState);
        }
        else
        {
            // A zero step is caught before counting steps. Step may still be null when it is not
            // required, and it is then passed to CalculateNumberOfSteps as null.
            if (Step != null && Math.Abs((double)Step - 0) < 0.00001)
            {
                isValid = false;
                Errors.Add(BestmixToken.ErrMsg_StepIs0);
            }
            else if (FromTillStep.CalculateNumberOfSteps(From.Value, Till.Value, Step) > 100)
            {
                isValid = false;
                Errors.Add(BestmixToken.ErrMsg_StepExceeds100);
            }
            else if (From > Till)
            {
                isValid = false;
                Errors.Add(BestmixToken.ErrMsg_FromValueGreaterThanTill);
            }
            else if (Step < 0)
            {
                isValid = false;
                Errors.Add(BestmixToken.ErrMsg_StepIsNegative);
            }
        }

        return isValid;
    }

    /// <summary>
    /// Runs the shared multiblend optimization parametrics function through the shared state's
    /// view-model helper, using an argument built from that shared state.
    /// </summary>
    private async Task<FunctionResponse> Optimize()
    {
        return await _sharedState.ViewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendOptimizationParametrics,
            _sharedState.GetRecipeMultiblendOptimizationParametricsArg());
    }
}
