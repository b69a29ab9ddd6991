/*
 * Keeps the multiblend recipe editor's site and dimension filters in step with its child tab view
 * models, and runs the recipe-level commands. Choosing a site or dimension stores the choice here
 * and then passes its Id to each child view model in a fixed order, skipping any child that is
 * null. A dimension change also sets the helper's current dimension and then rebuilds the site
 * list, because the sites offered depend on it. The optimize preparation, sensitivity,
 * load-results, load-constraints and equation commands all call server functions through
 * _viewModelHelper.ExecuteFunctionPassingSharedState. Sensitivity, a clean load of results and the
 * equation command then refresh the views through OnAfterSolutionChanged.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Business.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.Trackers.Multiblend;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Multiblend.ConsolidatedMaterials;
using Bestmix.Frontend.ViewModels.Main.Multiblend.ExternalConstraints;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Materials;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Multiblend;
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Frontend.ViewModels.Dialogs;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend;

public sealed partial class RecipeMultiblendEditViewModel : EditViewModelBase<RecipeMultiblend>, IHasRelatedData
{
    /// <summary>
    /// Builds editable form-field template settings from the project template's intermediate screen
    /// settings, keyed by the formula project form-field keys and limited to the template's domain
    /// type and sub-type.
    /// </summary>
    internal List<Norrorel.Framework.Frontend.Classes.Form.NorrorelFormTemplateSetting> GetFormFieldTemplateSettings()
    {
        return TemplateSettingsHelper.GetFormTemplateSettingsForEdit<Bestmix.Domain.NorrorelEnums.FormFieldKeys.FormulaProjectFormFieldKey>(_viewModelHelper.ProjectTemplate.TemplateSettings.IntermediateScreenSettings, _viewModelHelper.ProjectTemplate.ForDomainType,
            _viewModelHelper.ProjectTemplate.DomainSubType);
    }

    #region Filters

    /// <summary>
    /// Fills the dimension filter with the project's dimensions, ordered by Id.
    /// </summary>
    public async Task RepopulateDimensionsForFilter()
    {
        // Only list dimensions whose Id is among the helper's dimension ids are kept, so an id
        // with no matching list object is simply left out of the filter.
        var dimensionIds = _viewModelHelper.GetDimensionIds();
        var dimensions = (await ApiClient.GetListObjects<ListDimension>()).Where(x => dimensionIds.Contains(x.Id)).OrderBy(x => x.Id).ToList();

        // The existing collection is cleared and refilled rather than replaced, so anything bound
        // to DimensionsForFilter keeps the same instance.
        DimensionsForFilter.Clear();
        DimensionsForFilter.AddRange(dimensions);
    }

    /// <summary>
    /// addedSiteIds is optional: when it is given and a real site is selected, any added id other
    /// than the selected one resets the selection.
    /// </summary>
    public async Task RepopulateSitesForFilter(IEnumerable<int> addedSiteIds = null)
    {
        // Id -1 marks the synthetic "global" entry, which does not come from the API and is
        // rebuilt on every call, so it is recognised by Id rather than by instance.
        var globalSite = new ListSite { Id = -1, Description = new MultiLanguageTextDto(BestmixToken.UILabel_ProjectSiteFilterGlobal.TokenTranslatedValue) };
        var sites = new List<ListSite>();
        // The ids depend on whether the consolidated tab is active and whether a solution exists,
        // which is why the tab handlers below call this method again.
        var siteIds = _viewModelHelper.GetSiteIds(IsConsolidatedTabSelected, SolutionAvailable);

        // The global entry is offered only when there are no sites or several. For example, ids
        // {3} give just [site 3], while ids {3, 5} give [global, site 3, site 5].
        if (siteIds.Count == 0 || siteIds.Count > 1)
        {
            sites.Add(globalSite);
        }

        // Real sites are sorted by description text after the global entry. An id with no matching
        // list object is dropped, so the list can hold fewer sites than siteIds.
        sites.AddRange((await ApiClient.GetListObjects<ListSite>()).Where(x => siteIds.Contains(x.Id)).OrderBy(x => x.DescriptionText));

        SitesForFilter.Clear();
        SitesForFilter.AddRange(sites);
        // && binds tighter than ||, so the last clause reads "a real site is selected, added ids
        // were given, and one of them differs from it". For example, with site 3 selected, added
        // [3] keeps it, while added [3, 7] resets it.
        if (SelectedSiteForFilter == null || !siteIds.Contains(SelectedSiteForFilter.Id) || SelectedSiteForFilter.Id != globalSite.Id && addedSiteIds != null && addedSiteIds.Any(x => x != SelectedSiteForFilter.Id))
        {
            SelectedSiteForFilter = globalSite;
            // With exactly one site id no global entry was added, so sites holds that site or
            // nothing. SingleOrDefault then yields null on an empty list, and the global entry
            // stays selected.
            if (siteIds.Count == 1)
            {
                var singleSite = sites.SingleOrDefault();
                if (singleSite != null)
                {
                    SelectedSiteForFilter = singleSite;
                }
            }
            // Runs only when the selection was reset, refreshing the tooltip and the child view
            // models for the new choice.
            await SiteFilterUpdated(SelectedSiteForFilter);
        }
        // Projects that are not multi-site are always pinned to the entity's own site, overriding
        // whatever was chosen above.
        if (!IsMultiSiteType && SelectedSiteForFilter != Entity.Site)
        {
            SelectedSiteForFilter = Entity.Site;
            await SiteFilterUpdated(SelectedSiteForFilter);
        }
    }

    /// <summary>
    /// Takes an object, not a ListSite, and casts it. The tooltip is rebuilt from the site's
    /// description before the children are notified.
    /// </summary>
    private async Task SiteFilterUpdated(object arg)
    {
        var selectedSite = arg.Cast<ListSite>();
        SiteFilterToken = BestmixToken.Button_SiteFilter.WithTooltipParams(selectedSite.DescriptionOrNoDescription);
        await SiteFilterSelected(selectedSite);
    }

    /// <summary>
    /// The selection is stored even when it is null, but only a non-null site is passed on. Each
    /// awaited child finishes before the next one starts.
    /// </summary>
    public async Task SiteFilterSelected(ListSite selectedSite)
    {
        // Bepaal welke sites actief zijn
        SelectedSiteForFilter = selectedSite;

        if (selectedSite != null)
        {
            // Filter de visualisaties met de betreffende sites
            if (FormulaMultiblendFormulasViewModel != null)
            {
                await FormulaMultiblendFormulasViewModel.OnAfterSiteFilterSelected(selectedSite.Id);
            }

            if (FormulaMultiblendMaterialsViewModel != null)
            {
                await FormulaMultiblendMaterialsViewModel.OnAfterSiteFilterSelected(selectedSite.Id);
            }

            if (FormulaMultiblendConsolidatedMaterialsViewModel != null)
            {
                await FormulaMultiblendConsolidatedMaterialsViewModel.OnAfterSiteFilterSelected(selectedSite.Id);
            }

            if (FormulaMultiblendExternalConstraintsViewModel != null)
            {
                await FormulaMultiblendExternalConstraintsViewModel.OnAfterSiteFilterSelected(selectedSite.Id);
            }

            FormulaMultiblendNutrientsViewModel?.OnAfterSiteFilterSelected(selectedSite.Id);

            if (FormulaMultiblendParametersOverviewViewModel != null)
            {
                await FormulaMultiblendParametersOverviewViewModel.OnAfterSiteFilterSelected(selectedSite.Id);
            }

            // The extra-information view model is told last and receives no site id.
            FormulaMultiblendExtraInformationViewModel?.OnAfterSiteFilterSelected();
        }
    }

    /// <summary>
    /// The consolidated-tab flag changes which site ids the helper returns, so the site list is
    /// rebuilt right away.
    /// </summary>
    private async Task OnConsolidatedMaterialsTabActivated(object sender, ActivationEventArgs e)
    {
        IsConsolidatedTabSelected = true;
        await RepopulateSitesForFilter();
    }

    private async Task OnConsolidatedMaterialsTabDeactivated(object sender, DeactivationEventArgs e)
    {
        // When the tab is closed, the flag and the site list are left as they are; they are only
        // rebuilt when the tab is deactivated without closing.
        if (!e.WasClosed)
        {
            IsConsolidatedTabSelected = false;
            await RepopulateSitesForFilter();
        }
    }

    #endregion Filters

    #region Dimensions

    /// <summary>
    /// Mirrors SiteFilterUpdated: it casts the argument, puts the dimension's description in the
    /// tooltip, then applies the selection.
    /// </summary>
    private async Task DimensionFilterUpdated(object arg)
    {
        var selectedDimension = arg.Cast<ListDimension>();
        DimensionFilterToken = BestmixToken.Button_DimensionFilter.WithTooltipParams(selectedDimension.DescriptionOrNoDescription);
        await DimensionFilterSelected(selectedDimension);
    }

    public async Task DimensionFilterSelected(ListDimension selectedDimension)
    {
        SelectedDimensionForFilter = selectedDimension;

        if (selectedDimension != null)
        {
            // Set before the children, OnDimensionSwitched and the site rebuild run, so all of
            // them already see the new dimension on the helper.
            _viewModelHelper.CurrentDimensionId = selectedDimension.Id;

            await DimensionIdSelected(selectedDimension.Id);
            await OnDimensionSwitched();

            // Pas de filters aan in afhankelijkheid van de gemarkeerde dimensie
            await RepopulateSitesForFilter();
        }
    }

    /// <summary>
    /// Same order of child notifications as for sites, but here the nutrients call is awaited and
    /// the extra-information view model is not notified.
    /// </summary>
    private async Task DimensionIdSelected(int selectedDimensionId)
    {
        // Bepaal welke dimensies actief zijn
        if (FormulaMultiblendFormulasViewModel != null)
        {
            await FormulaMultiblendFormulasViewModel.OnAfterDimensionFilterSelected(selectedDimensionId);
        }

        if (FormulaMultiblendMaterialsViewModel != null)
        {
            await FormulaMultiblendMaterialsViewModel.OnAfterDimensionFilterSelected(selectedDimensionId);
        }

        if (FormulaMultiblendConsolidatedMaterialsViewModel != null)
        {
            await FormulaMultiblendConsolidatedMaterialsViewModel.OnAfterDimensionFilterSelected(selectedDimensionId);
        }

        if (FormulaMultiblendExternalConstraintsViewModel != null)
        {
            await FormulaMultiblendExternalConstraintsViewModel.OnAfterDimensionFilterSelected(selectedDimensionId);
        }

        if (FormulaMultiblendNutrientsViewModel != null)
        {
            await FormulaMultiblendNutrientsViewModel.OnAfterDimensionFilterSelected(selectedDimensionId);
        }

        if (FormulaMultiblendParametersOverviewViewModel != null)
        {
            await FormulaMultiblendParametersOverviewViewModel.OnAfterDimensionFilterSelected(selectedDimensionId);
        }
    }

    #endregion Dimensions

    #region Optimize progress indicator

    private double _optimizeProgressPercentage;
    public double OptimizeProgressPercentage
    {
        get
        {
            return _optimizeProgressPercentage;
        }
        set
        {
            // Exact double comparison: any change in value, however small, raises the
            // notification; only an identical value is ignored.
            if (_optimizeProgressPercentage == value)
                return;
            _optimizeProgressPercentage = value;
            OnPropertyChanged(nameof(OptimizeProgressPercentage));
        }
    }

    private string _optimizeProgressInfo;
    public string OptimizeProgressInfo
    {
        get
        {
            return _optimizeProgressInfo;
        }
        set
        {
            // Ordinal comparison treats two nulls as equal, so setting null again raises no
            // notification.
            if (string.Equals(_optimizeProgressInfo, value, System.StringComparison.Ordinal))
                return;

            _optimizeProgressInfo = value;
            OnPropertyChanged(nameof(OptimizeProgressInfo));
        }
    }

    private string _optimizeProgressTaskId;
    public string OptimizeProgressTaskId
    {
        get
        {
            return _optimizeProgressTaskId;
        }
        set
        {
            if (string.Equals(_optimizeProgressTaskId, value, System.StringComparison.Ordinal))
                return;

            _optimizeProgressTaskId = value;
            OnPropertyChanged(nameof(OptimizeProgressTaskId));
        }
    }

    private bool _showOptimizeProgress;
    public bool ShowOptimizeProgress
    {
        get
        {
            return _showOptimizeProgress;
        }
        set
        {
            if (_showOptimizeProgress == value)
                return;
            _showOptimizeProgress = value;
            OnPropertyChanged(nameof(ShowOptimizeProgress));
        }
    }

    /// <summary>
    /// True only in the internal application scope. It is worked out on each read and raises no
    /// change notification of its own.
    /// </summary>
    public bool CanShowOptimizeProgress => NorrorelApplication.CurrentApplication.IsInternalScope;

    #endregion Optimize progress indicator

    #region Logic ---> is actually related to Entity but is needed in xaml...

    /// <summary>
    /// These flags all return false when Entity is null, so a pair such as IsBatchProjectType and
    /// IsNotBatchProjectType can both be false. They are not simple negations of each other.
    /// </summary>
    public bool IsBatchProjectType
    {
        get { return Entity != null && BestmixFormulaProjectSpecificType.IsBatchProjectType(Entity.ProjectTypeName); }
    }

    public bool IsNotBatchProjectType
    {
        get { return Entity != null && !BestmixFormulaProjectSpecificType.IsBatchProjectType(Entity.ProjectTypeName); }
    }

    public bool IsMultiSiteType
    {
        get { return Entity != null && BestmixFormulaProjectSpecificType.IsMultiSiteType(Entity.ProjectTypeName); }
    }

    public bool IsMultiDimensionType
    {
        get { return Entity != null && BestmixFormulaProjectSpecificType.IsMultiDimensionType(Entity.ProjectTypeName); }
    }
    /// <summary>
    /// Like the batch pair, this returns false with no entity, not the negation of
    /// IsMultiDimensionType.
    /// </summary>
    public bool IsNotMultiDimensionType
    {
        get { return Entity != null && !BestmixFormulaProjectSpecificType.IsMultiDimensionType(Entity.ProjectTypeName); }
    }

    public bool IsSiteSpecificType
    {
        get { return Entity != null && BestmixFormulaProjectSpecificType.IsSiteSpecificType(Entity.ProjectTypeName); }
    }

    #endregion Logic

    #region Commands

    #region Optimize
    /// <summary>
    /// Returns false to stop the optimization when the lock forces a close or when either
    /// validation reports formula errors; in those error cases the messages dialog is shown first.
    /// </summary>
    private async Task<bool> PrepareOptimize()
    {
        // Haal de results opnieuw op van het orginele recept
        if (Entity.AutoLoadConstraintsBeforeOptimization && !SolutionAvailable)
        {
            await LoadResults(false);
            await LoadConstraints(false);
        }
        // The sync runs before the lock check and the validations, so the validation functions
        // work on the freshly synced shared state.
        await _viewModelHelper.SyncDataForOptimization();
        // Controleer of een ingeladen recept als lock gebruikt moet worden.
        if (await _lockViewModelHelper.IsCloseForcedBecauseOfLock())
        {
            return false;
        }

        // The function's JSON result is deserialized, and any formula error opens the optimization
        // messages dialog and cancels.
        var validationResultBeforeOptimize = (await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendValidateFormulas)).Result.Json.FromJson<RecipeMultiblendValidateFormulasResult>();
        if (validationResultBeforeOptimize.FormulaErrors.Any())
        {
            var currentFormulaErrors = new FormulaMessageRowCollection();
            currentFormulaErrors.AddRange(validationResultBeforeOptimize.FormulaErrors);
            var formulaViewModel = new FormulaMessagesDialogViewModel(currentFormulaErrors, BestmixToken.Optimization_Messages, UserSettingKey.Multiblend_OptimizeResult_GridControl, BestmixImage.Optimize);
            await DialogProvider.ShowDialog(formulaViewModel, this);
            return false;
        }

        // Swing constraints are validated only when the swing feature is enabled and the entity
        // calculates with swing constraints.
        if (Wds.SwingEnabled())
        {
            if (Entity.CalculateWithSwingConstraints)
            {
                var validationResultSwingBeforeOptimize =
                    (await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendValidateSwingConstraints)).Result.Json
                    .FromJson<RecipeMultiblendValidateSwingConstraintsResult>();
                if (validationResultSwingBeforeOptimize.FormulaErrors.Any())
                {
                    var currentFormulaErrors2 = new FormulaMessageRowCollection();
                    currentFormulaErrors2.AddRange(validationResultSwingBeforeOptimize.FormulaErrors);
                    var formulaViewModel2 = new FormulaMessagesDialogViewModel(currentFormulaErrors2, BestmixToken.Optimization_Messages, UserSettingKey.Multiblend_OptimizeResult_GridControl, BestmixImage.Optimize);
                    await DialogProvider.ShowDialog(formulaViewModel2, this);
                    return false;
                }
            }
        }

        return true;
    }
    #endregion

    #region Sensitivity

    private async Task CalculateSensitivity()
    {
        // The scheduled model release is stopped before the sensitivity calculation and scheduled
        // again only after it returns.
        _viewModelHelper.AbortScheduleFreeModel();

        // The solver comes from the "MultiblendSolverOneByOne" setting, with HiGHS passed as the
        // fallback kind.
        var solverKind = SolverHelper.DetermineSolverKind(ConfigurationAppSettings.Get("MultiblendSolverOneByOne"), SolverKind.HiGHS);
        // A missing or unparseable setting means parallel. For example, "False" gives false, while
        // "no" or an absent key gives true.
        if (!bool.TryParse(ConfigurationAppSettings.Get("MultiblendOptimizeOnebyOneInParallel"), out var runInParallel))
        {
            runInParallel = true;
        }
        await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendCalculateSensitivity,
            new RecipeMultiblendCalculateSensitivityArg(solverKind, runInParallel));

        _viewModelHelper.ScheduleFreeModel();

        await OnAfterSolutionChanged();
    }
    #endregion

    #region LoadResults
    private async Task LoadResults(bool showErrorMessages = true)
    {
        // With no formulas nothing happens: no permission check, no lock check and no load.
        if (Entity.Formulas.Any())
        {
            // Als niet alle benodigde dimensies beschikbaar zijn, kan er niet verder worden gegaan met laden
            if (!HasDimensionsReadPermission)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_DimensionBlockedBySecurity);
                return;
            }

            // Controleer of een ingeladen recept als lock gebruikt moet worden.
            if (await _lockViewModelHelper.IsCloseForcedBecauseOfLock())
            {
                return;
            }

            // Recorded before loading so that, if the entity had no pending changes, the loaded
            // results can be marked clean afterwards instead of counting as user edits.
            var hadChanges = await HasPendingChanges();

            var functionResponse = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendLoadStoredResults,
                new RecipeMultiblendLoadStoredResultsArg(false, showErrorMessages));
            // The result is ignored if the shared state was disposed while the server function
            // ran.
            if (functionResponse.Success && !_viewModelHelper.SharedStateHasBeenDisposed)
            {
                var result = functionResponse.Result.Json.FromJson<RecipeMultiblendLoadStoredResultsResult>();
                // A clean load clears the solution phase and the composition dirty flags on all
                // recipes before the views refresh.
                if (result.FormulaErrors.IsNullOrEmpty())
                {
                    _viewModelHelper.ChangeManagement.ProjectPhase.ClearDirty(FormulaProjectPhase.Solution);
                    _viewModelHelper.ChangeManagement.RecipeChanges.ClearDirtyOnAll(FormulaChanges.Composition);

                    await OnAfterSolutionChanged();
                }
                else
                {
                    // PrepareOptimize passes false here, so errors found during its auto-load stay
                    // silent.
                    if (showErrorMessages)
                    {
                        var currentFormulaErrors = new FormulaMessageRowCollection();
                        currentFormulaErrors.AddRange(result.FormulaErrors);
                        var formulaViewModel = new FormulaMessagesDialogViewModel(currentFormulaErrors, BestmixToken.LoadResults_Messages, UserSettingKey.Multiblend_LoadResultsResult_GridControl,
                            BestmixImage.LoadResults);
                        await DialogProvider.ShowDialog(formulaViewModel, this);
                    }
                }

                // The checkpoint is reset whenever the function succeeded and there were no
                // earlier changes, even if formula errors came back.
                if (!hadChanges)
                {
                    // Als alle prepare stappen al uitgevoerd zijn, dan deze nu schoon aangeven
                    ApiClient.ResetPendingChangesCheckpoint(Entity);
                }
            }
        }
    }
    #endregion

    #region LoadConstraints
    private async Task LoadConstraints(bool showConfirmationMessage = true)
    {
        // The bool argument asks the server to initialise stock; it is true until a load leaves
        // the entity with stock constraints.
        var functionResponse = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendLoadConstraints, new FunctionArgument().WithBool(_shouldInitializeStockForLoadConstraints));
        if (functionResponse.Success)
        {
            _viewModelHelper.ChangeManagement.ProjectChanges.MakeDirty(FormulaProjectChanges.MaterialPrice);

            _viewModelHelper.EnsureSolverStatusRebuild();
            // Stock counts only when both the helper and the entity enable it. For example,
            // ApplyStock true with CalculateWithStock false and no contract stock falls to the
            // next branch, so the consumption control gets Entity.MaterialConstraints.
            var multiblendApplyStock = _viewModelHelper.ApplyStock && Entity.CalculateWithStock;
            var multiblendApplyContractStock = _viewModelHelper.ApplyContractStock && Entity.CalculateWithContractStock;
            if (multiblendApplyStock || multiblendApplyContractStock)
            {
                // The market control is loaded whenever stock or contract stock applies. Both the
                // stock and the contract-stock controls receive Entity.MaterialStockConstraints.
                FormulaMultiblendMaterialsViewModel.MaterialsMarketControl.LoadConstraints(Entity.MaterialMarketConstraints);
                if (multiblendApplyStock)
                {
                    FormulaMultiblendMaterialsViewModel.MaterialsStockControl.LoadConstraints(Entity.MaterialStockConstraints);
                }

                if (multiblendApplyContractStock)
                {
                    FormulaMultiblendMaterialsViewModel.MaterialsContractStockControl.LoadConstraints(Entity.MaterialStockConstraints);
                }
            }
            else if (_viewModelHelper.ApplyStock || _viewModelHelper.ApplyContractStock)
            {
                FormulaMultiblendMaterialsViewModel.MaterialsConsumptionControl.LoadConstraints(Entity.MaterialConstraints);
            }
            else
            {
                // With neither stock kind enabled on the helper, the consumption control gets the
                // market constraints.
                FormulaMultiblendMaterialsViewModel.MaterialsConsumptionControl.LoadConstraints(Entity.MaterialMarketConstraints);
            }

            // The overview is refreshed only when it is visible.
            if (FormulaMultiblendMaterialsViewModel.IsOverviewVisible)
            {
                await FormulaMultiblendMaterialsViewModel.MaterialsOverviewControl.OnAfterSolutionChanged();
            }

            // Set from the loaded result, so the next call asks for stock initialisation only when
            // the entity still has no stock constraints.
            _shouldInitializeStockForLoadConstraints = !Entity.MaterialStockConstraints.Any();
            if (showConfirmationMessage)
            {
                DialogProvider.ShowHideableDialog(this, BestmixDomainType.RecipeMultiblend.TranslateToken, BestmixToken.Msg_LoadConstraintsSuccesfullyExecuted, BestmixToken.Button_LoadConstraints, MsgBoxButton.OK, MsgBoxImage.Information);
            }
        }
    }
    #endregion
    #region BatchProcessing
    private async Task BatchProcessing()
    {
        // The factory is called on each run, so every batch-processing session gets its own
        // helper.
        var wizardHelper = _multiblendBatchProcessingHelperFactory();
        await wizardHelper.ShowMultiblendChangeCompositionSelectionButtons();
    }
    #endregion
    #region ExecuteDataEquation

    private async Task ExecuteRecipeMultiblendEquation()
    {
        var recipes = Entity.Formulas;
        if (recipes.Any())
        {
            // The ?. means a missing project template is handled like a missing equation id, and
            // the user sees the same message box.
            var equationId = _viewModelHelper.ProjectTemplate?.MultiblendRecipeEquationId;
            if (equationId == null)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_CalculateEquationNotPossibleNoEquation, BestmixToken.MsgBox_CalculateEqution);
                return;
            }

            // Maak een map met dimensie id naar lijst met recipe ids
            var recipesWithDimension = recipes
                .GroupBy(x => x.DimensionId.GetValueOrDefault())
                .ToDictionary(x => x.Key, x => x.Select(recipe => recipe.Id).ToList());

            var arg = new RecipeMultiblendExecuteFormulaDataEquationArg(equationId.Value, recipesWithDimension);
            await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendExecuteFormulaDataEquation, arg);
            // The views are refreshed after the equation call whatever the function's response
            // was, since its success is not checked.
            await OnAfterSolutionChanged();
        }
    }
    #endregion

    #endregion Commands
}
