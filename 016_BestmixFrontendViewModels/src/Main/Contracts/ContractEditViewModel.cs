/*
 * Edits a contract as a set of tab parts (general, analysis, constraints, prices). Which tabs
 * exist depends on both function permissions and the tab settings of the contract's template.
 * After the entity opens, the template is fetched, the parts are added or removed, the default tab
 * is activated and a template-aware validator is built, in that order. Edits to the analysis mark
 * it as pending, and saving or closing with pending changes can first run the equation when a user
 * setting asks for that. Running the equation can show an intermediate result dialog before the
 * final calculation refreshes the analysis display values.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Validation;
using Bestmix.Business.Helpers.Contracts;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Equations;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Ingredients;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.Frontend.Classes.Menu;
using Newtonsoft.Json;
using TabKeys = Bestmix.Domain.NorrorelEnums.TabKeys;

namespace Bestmix.Frontend.ViewModels.Main.Contracts;

public sealed class ContractEditViewModel : EditViewModelBase<Contract>
{
    /// <summary>
    /// Only the two-argument constructor sets this; OnViewLoaded uses it to open the contract
    /// directly when the view was opened from Multiblend, and otherwise it stays 0.
    /// </summary>
    private readonly int _contractId;

    private readonly ContractOpenedFrom _openedFrom;

    /// <summary>
    /// Created in OnAfterEntityOpened, so it is null until an entity is open; ExecuteEquation
    /// passes it to the analysis recalculation.
    /// </summary>
    private BestmixSharedBusinessServices _sharedBusinessServices;

    /// <summary>
    /// Set after ExecuteEquation completes, even when the user declined the result dialog;
    /// OnAnalysisValueChanged clears it so the next save or close considers running the equation
    /// again.
    /// </summary>
    private bool _executedEquation;

    private bool _hasPendingAnalysisChanges;


    public bool HasPermissionRunEquation
    {
        get
        {
            // Needs both the licensed feature and the function permission; the calculate button
            // also uses this value to decide whether it is visible.
            return Permissions.HasFeature(BestmixFeature.UseEquations) &&
                   Permissions.HasFunctionPermission(BestmixFunctionPermission.ContractFunction_Calculate);
        }
    }

    public bool HasAccessRunEquation
    {
        get
        {
            // The "is not true" check means a missing equation or a null BlockedBySecurity flag
            // does not block the run; update access, edit mode and the run permission are still
            // required.
            return HasAccessUpdate && Entity?.Equation?.BlockedBySecurity is not true && !IsViewMode && HasPermissionRunEquation;
        }
    }


    public bool HasPendingAnalysisChanges
    {
        get => _hasPendingAnalysisChanges;
        set
        {
            if (_hasPendingAnalysisChanges == value)
            {
                return;
            }

            _hasPendingAnalysisChanges = value;
            OnPropertyChanged(nameof(HasPendingAnalysisChanges));
        }
    }

    public ContractTemplate ContractTemplate
    {
        get;
        private set
        {
            // The equality guard suppresses redundant notifications; the three tab visibility
            // properties are derived from the template, so they are raised whenever it changes.
            if (Equals(field, value))
            {
                return;
            }

            field = value;

            OnPropertyChanged(nameof(IsAnalysisVisible));
            OnPropertyChanged(nameof(IsConstraintsVisible));
            OnPropertyChanged(nameof(IsPricesVisible));
            OnPropertyChanged(nameof(ContractTemplate));
        }
    }

    public ContractGeneralViewModel GeneralViewModel
    {
        get;
        private set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(GeneralViewModel));
        }
    }

    public ContractAnalysisViewModel AnalysisViewModel
    {
        get;
        private set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(AnalysisViewModel));
        }
    }

    public ContractConstraintsViewModel ConstraintsViewModel
    {
        get;
        private set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(ConstraintsViewModel));
        }
    }

    public ContractPricesViewModel PricesViewModel
    {
        get;
        private set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(PricesViewModel));
        }
    }


    public bool IsAnalysisVisible
    {
        get
        {
            // A null template or missing settings makes the null-conditional chain yield null, and
            // "== true" turns that into false, so the tab is hidden.
            return Permissions.HasFunctionPermission(BestmixFunctionPermission.ContractEdit_Tab_Analysis) &&
                   ContractTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(TabKeys.ContractTabKey.Analysis.Name) == true;
        }
    }

    public bool IsConstraintsVisible
    {
        get
        {
            return Permissions.HasFunctionPermission(BestmixFunctionPermission.ContractEdit_Tab_Constraints) &&
                   ContractTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(TabKeys.ContractTabKey.Constraints.Name) == true;
        }
    }

    public bool IsPricesVisible
    {
        get
        {
            return Permissions.HasFunctionPermission(BestmixFunctionPermission.ContractEdit_Tab_Prices) &&
                   ContractTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(TabKeys.ContractTabKey.Prices.Name) == true;
        }
    }


    /// <summary>
    /// Parameterless construction counts as opened from the overview; the contract id stays 0 and
    /// OnViewLoaded falls through to the base loading path.
    /// </summary>
    public ContractEditViewModel()
    {
        _openedFrom = ContractOpenedFrom.Overview;
    }

    public ContractEditViewModel(int contractId, ContractOpenedFrom openedFrom)
    {
        _contractId = contractId;
        _openedFrom = openedFrom;
    }


    /// <summary>
    /// The template must be loaded before the parts are built, because the visibility checks read
    /// it; ActivateDefaultTab and the validator also dereference it.
    /// </summary>
    public override async Task OnAfterEntityOpened()
    {
        await base.OnAfterEntityOpened();

        _sharedBusinessServices = new BestmixSharedBusinessServices(SharedBusinessServices);

        ContractTemplate = await ApiClient.Get<ContractTemplate>(Entity.TemplateId, false, null);

        AddContractEditViewModelParts();

        // Raised here because the run-access check reads Entity, which only becomes available once
        // it has been opened.
        NotifyOfPropertyChange(nameof(HasAccessRunEquation));

        await ActivateDefaultTab();

        Validator = new ContractValidator(this, ContractTemplate);
    }

    public override async Task<bool> CanClose()
    {
        using var _ = UiThreadInvoker.FocusCleaner;

        // The pre-save equation step is only offered when there are pending changes; otherwise
        // null is passed and no step runs before saving.
        Func<Task> executeFunc = await HasPendingChanges() ? ExecuteEquationBeforeSave : null;

        return await HandlePendingChanges(executeFunc);
    }

    public override Task OnViewLoaded()
    {
        if (_openedFrom == ContractOpenedFrom.Multiblend)
        {
            return OpenEntity(_contractId, null);
        }

        return base.OnViewLoaded();
    }


    public override async Task CustomizeGroupedButtonBar(NorrorelMenuItemGroupCollection buttonGroupsCollection)
    {
        await base.CustomizeGroupedButtonBar(buttonGroupsCollection);

        // The enabled state is re-evaluated through the lambda, whereas visibility is fixed from
        // HasPermissionRunEquation at the moment the bar is built.
        var executeEquationButton = new NorrorelMenuButton(
                BestmixToken.Button_Equation_Calculate,
                BestmixImage.Equation,
                CommandBuilder.CreateAsync(() => ExecuteEquation(false)),
                () => HasAccessRunEquation,
                170)
            .WithIsVisible(HasPermissionRunEquation);

        buttonGroupsCollection.AddToSpecificGroup(40, executeEquationButton);
    }

    /// <summary>
    /// Brings the parts in line with current visibility: General is created once, while every other
    /// tab is created when it is visible and missing, and removed and cleared when it is no longer
    /// visible. For example, with Analysis visible, Prices hidden and both already present,
    /// Analysis stays, Prices is removed and nothing is added.
    /// </summary>
    private void AddContractEditViewModelParts()
    {
        var editViewModelParts = new List<IEditViewModelPart>();

        if (GeneralViewModel == null)
        {
            GeneralViewModel = new ContractGeneralViewModel();
            editViewModelParts.Add(GeneralViewModel);
        }

        if (IsAnalysisVisible)
        {
            if (AnalysisViewModel == null)
            {
                AnalysisViewModel = new ContractAnalysisViewModel();
                editViewModelParts.Add(AnalysisViewModel);
            }
        }
        else if (AnalysisViewModel != null)
        {
            RemoveEditViewModelParts([AnalysisViewModel]);
            AnalysisViewModel = null;
        }

        if (IsConstraintsVisible)
        {
            if (ConstraintsViewModel == null)
            {
                ConstraintsViewModel = new ContractConstraintsViewModel();
                editViewModelParts.Add(ConstraintsViewModel);
            }
        }
        else if (ConstraintsViewModel != null)
        {
            RemoveEditViewModelParts([ConstraintsViewModel]);
            ConstraintsViewModel = null;
        }

        if (IsPricesVisible)
        {
            if (PricesViewModel == null)
            {
                PricesViewModel = new ContractPricesViewModel();
                editViewModelParts.Add(PricesViewModel);
            }
        }
        else if (PricesViewModel != null)
        {
            RemoveEditViewModelParts([PricesViewModel]);
            PricesViewModel = null;
        }

        // Skips the add call when no new part was created.
        if (editViewModelParts.Any())
        {
            AddEditViewModelParts(editViewModelParts);
        }
    }

    private async Task ActivateDefaultTab()
    {
        // Maps the template's default tab name to a part. A tab that is hidden or a name that is
        // not recognised yields null, and then no tab is activated. General has no visibility
        // check.
        EditViewModelPartBase<Contract> defaultTab = ContractTemplate.TemplateSettings.TabSettings.DefaultTabName switch
        {
            "General" => GeneralViewModel,
            "Analysis" when IsAnalysisVisible => AnalysisViewModel,
            "Constraints" when IsConstraintsVisible => ConstraintsViewModel,
            "Prices" when IsPricesVisible => PricesViewModel,
            _ => null,
        };

        if (defaultTab != null)
        {
            await ActivateItemAsync(defaultTab);
        }
    }

    /// <summary>
    /// Marks the analysis as edited and invalidates the previous run, so ExecuteEquationBeforeSave
    /// will consider running the equation again.
    /// </summary>
    public void OnAnalysisValueChanged()
    {
        HasPendingAnalysisChanges = true;
        _executedEquation = false;
    }

    private async Task ExecuteEquationBeforeSave()
    {
        // Does nothing when the equation already ran since the last analysis change, when nothing
        // changed, or when the user may not run it.
        if (_executedEquation || !HasPendingAnalysisChanges || !HasAccessRunEquation)
        {
            return;
        }

        // The setting is stored as JSON; only an explicit true triggers a run, and a missing or
        // false value skips it.
        var executeEquationBeforeSave = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_EquationsAlwaysExecute.Name)
            .FromJson<bool?>();

        if (executeEquationBeforeSave is true)
        {
            await ExecuteEquation(true);
        }
    }

    /// <summary>
    /// Runs in two phases: an optional preview (Bool = true, with the equation id) whose dialog
    /// result decides whether the final run (Bool = false) happens and updates the analysis. An
    /// automatic call always goes on to the final run. A failed response or a handled exception
    /// returns early and leaves the flags unchanged.
    /// </summary>
    public async Task ExecuteEquation(bool isAutomaticallyCalled)
    {
        if (!HasAccessRunEquation)
        {
            return;
        }

        // A user-selected equation id takes precedence over the contract's own equation; if
        // neither exists, nothing runs.
        var alternativeEquationId = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_EquationId.Name).FromJson<int?>();

        if (!Entity.EquationId.HasValue && !alternativeEquationId.HasValue)
        {
            return;
        }

        var showResultScreen = true;

        var showIntermediateResultScreen = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_EquationsShowIntermediateScreen.Name)
            .FromJson<bool?>();

        if (showIntermediateResultScreen is true)
        {
            ListEquation equation;
            // For the preview, the alternative id is resolved through the list object cache;
            // otherwise the contract's own equation is used.
            if (alternativeEquationId != null)
            {
                var id = alternativeEquationId.Value;
                equation = ApiClient.ListObjectCache.Get<ListEquation>(id);
            }
            else
            {
                equation = Entity.Equation;
            }

            FunctionResponse response;
            try
            {
                response = await ExecuteFunction(ApiFunction.ExecuteEquation, Entity, new FunctionArgument
                {
                    Bool = true,
                    Int = equation.Id
                });
            }
            catch (NorrorelException e)
            {
                ExceptionHandler.Handle(e);
                return;
            }

            if (!response.Success)
            {
                return;
            }

            var equationResultWrapper = response.Result.Json.FromJson<IngredientEquationResultWrapper>();

            var nutrientSelectionTable = await GetNutrientSelectionTableFromUserSettings();

            var viewModel = new IngredientEquationResultDialogViewModel(
                Entity,
                equationResultWrapper,
                nutrientSelectionTable,
                AnalysisViewModel?.NutrientViewName,
                !isAutomaticallyCalled,
                BestmixToken.UiLabel_CalculatedResultWithEquationForContract
                    .WithParams(equation.Code,
                        equation.DescriptionOrNoDescription,
                        Entity.DisplayValue));

            showResultScreen = await DialogProvider.ShowDialog(viewModel,
                this);
        }

        // Example: with the intermediate screen on, a manual run the user cancels gives false and
        // false here, so the final run is skipped, yet the flags below still mark the equation as
        // executed.
        if (showResultScreen || isAutomaticallyCalled)
        {
            FunctionResponse response;
            try
            {
                // Unlike the preview, this call passes no entity argument and sends the
                // alternative id, which may be null, instead of equation.Id.
                response = await ExecuteFunction(ApiFunction.ExecuteEquation, new FunctionArgument
                {
                    Bool = false,
                    Int = alternativeEquationId
                });
            }
            catch (NorrorelException e)
            {
                ExceptionHandler.Handle(e);
                return;
            }

            if (!response.Success)
            {
                return;
            }

            // After success, the contract's analysis display values are recalculated and the
            // analysis tab, if present, rebuilds its value collection.
            await ContractAnalysisHelper.CalculateAnalysisDisplayValuesAndOverlayAnalysis(_sharedBusinessServices, Entity);

            AnalysisViewModel?.CreateAndSetAnalysisValueCollection();
        }

        // This is also reached after a declined dialog, so pending analysis changes are cleared in
        // that case too.
        _executedEquation = true;
        HasPendingAnalysisChanges = false;
    }

    /// <summary>
    /// Prefers the table already chosen in the analysis tab; otherwise it reads a per-template user
    /// setting and returns null when nothing is stored under that key.
    /// </summary>
    private async Task<ListNutrientSelectionTable> GetNutrientSelectionTableFromUserSettings()
    {
        if (AnalysisViewModel?.NutrientSelectionTable != null)
        {
            return AnalysisViewModel.NutrientSelectionTable;
        }

        var nutrientSelectionTableKey = GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsLot_NutrientSelectionTable);

        var possibleNutrientSelectionTables = NutrientSelectionTableHelper.GetPossibleNutrientSelectionTables(ContractTemplate);

        return UserSettingsService.Data.GetValueForKey(nutrientSelectionTableKey.Name) == null
            ? null
            : await NutrientSelectionTableHelper.GetSelectedNutrientSelectionTable(this, possibleNutrientSelectionTables, nutrientSelectionTableKey);
    }

    private NorrorelUserSettingKey GetOrCreateUserTemplateKey(NorrorelUserSettingKey userSettingKey)
    {
        // The key name combines the setting name, the template id and the template domain type
        // name, so each contract template keeps its own value.
        string keyName = $"{userSettingKey.Name}_{ContractTemplate.Id}_{BestmixDomainType.ContractTemplate.Name}";

        return NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.Lot, keyName);
    }

    /// <summary>
    /// Forwards price changes from the general form to the prices tab; this does nothing when the
    /// prices tab is hidden.
    /// </summary>
    public void OnPriceChanged(double? visualPrice)
    {
        PricesViewModel?.OnPriceChanged(visualPrice);
    }

    public override async Task<bool> Save()
    {
        // Runs before the base save so that analysis values recalculated by the equation are part
        // of what gets saved.
        await ExecuteEquationBeforeSave();

        return await base.Save();
    }
}
