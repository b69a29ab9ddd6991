/*
 * Connects the multiblend edit shell view model to its shared state object and gives other view
 * models one access point to both. It caches the flags and material tab usages of the project
 * template, and it forwards queries about dimensions, sites, formulas, snapshots and external
 * constraints to the shared state. It also sets dirty flags for the project phase, project changes
 * and solver status. It schedules the release of the solver model after a delay, and it runs the
 * main-formula edit flow: fetch data, show the dialog, confirm snapshot removal, then apply the
 * result. ApplyProjectTemplate must run before the cached flags and usages are read. CleanUp
 * unhooks the error handler and disposes the shared state.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.Trackers.Multiblend;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Main.Formulas;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState
{
    /// <summary>
    /// Holds no entity or dimension state of its own, because Entity, ProjectTemplate and the
    /// dimension ids read through to the shell view model or the shared state.
    /// </summary>
    public sealed class RecipeMultiblendViewModelHelper
    {
        #region --- attributes ---

        private readonly RecipeMultiblendEditViewModel _shellViewModel;
        private readonly RecipeMultiblendSharedState _sharedState;
        /// <summary>
        /// Is non-null only while a delayed FreeModel is pending. ScheduleFreeModel aborts the old
        /// source before it creates a new one, so this helper holds at most one pending release.
        /// </summary>
        private CancellationTokenSource _cancellationTokenFreeModel;

        /// <summary>
        /// Sets how long FreeModel waits before it releases the solver model: 300 seconds, or five
        /// minutes after the last ScheduleFreeModel call.
        /// </summary>
        private const double _freeModelTimeoutSeconds = 300;

        /// <summary>
        /// Raised by OnResetSnapshots for whoever owns the snapshot lists.
        /// </summary>
        public event EventHandler ResetSnapshots;
        /// <summary>
        /// Raised by OnRemoveSnapshots, and also from ShowEditDialog when the user agrees to delete
        /// snapshots after the ingredient or product set changes.
        /// </summary>
        public event EventHandler RemoveSnapshots;

        #endregion

        #region --- ctor ---

        public RecipeMultiblendViewModelHelper(RecipeMultiblendEditViewModel shellViewModel, RecipeMultiblendSharedState sharedState)
        {
            _shellViewModel = shellViewModel;
            _sharedState = sharedState;
            // Subscribed here and unsubscribed in CleanUp. Without the unsubscribe, the shared
            // state would keep this helper reachable through the delegate.
            _sharedState.SyncDataForOptimizationFailed += HandleErrors;
        }

        private void HandleErrors(object sender, SyncDataForOptimizationFailedEventArgs e)
        {
            // Shows one generic message if any response reports failure. The individual
            // ReasonFailure texts are only collected to test whether any exist and are not passed
            // to the message box.
            if (e.FunctionResponses.Where(x => !x.Success).Select(x => x.ReasonFailure).ToList().Any())
            {
                _shellViewModel.DialogProvider.ShowMessageBox(_shellViewModel, BestmixToken.ErrMsg_CouldNotSyncDataForOptimization, BestmixToken.MsgBox_Title_AnErrorOccured);
            }
        }

        #endregion

        #region --- public properties ---

        public RecipeMultiblend Entity => _shellViewModel.Entity;

        /// <summary>
        /// Holds recipe ids handled as singleblend. CalculateVisualStdCostPerUnit returns null for
        /// these ids, and ShowEditDialog removes an id when its dialog is cancelled.
        /// </summary>
        public HashSet<int> RecipeIdsOptimizedAsSingleblend { get; } = new HashSet<int>();

        /// <summary>
        /// A CustomerId of -1 means the project is not tied to a customer.
        /// </summary>
        public bool IsCustomerSpecific => Entity.CustomerId != -1;

        //Project settings
        public bool IsMultiSiteType { get; private set; }

        public bool IsBatchProjectType { get; private set; }

        public bool IsMultiDimensionType { get; private set; }

        public bool ApplyStock { get; private set; }

        public bool ApplyContractStock { get; private set; }

        public bool ApplyContract { get; private set; }

        public bool ApplyBinAllocation { get; private set; }

        public bool ApplyTransfer { get; private set; }

        public bool SaveAveragePrices { get; private set; }

        public ListIngredientPricelist AveragePriceList { get; private set; }

        public ITabManager TabManager => _shellViewModel?.TabManager;

        /// <summary>
        /// Stores the template in the shared state, caches its flags with null read as false, and
        /// derives the six tab usages from the same flags. Until this runs, the cached flags are
        /// false and the usages are null.
        /// </summary>
        public void ApplyProjectTemplate(RecipeProjectTemplate projectTemplate)
        {
            _sharedState.ProjectTemplate = projectTemplate;

            ApplyStock = projectTemplate.ApplyStock ?? false;
            ApplyContractStock = projectTemplate.ApplyContractStock ?? false;
            ApplyContract = projectTemplate.ApplyContract ?? false;
            ApplyBinAllocation = projectTemplate.ApplyBinAllocation ?? false;
            ApplyTransfer = projectTemplate.ApplyTransfer ?? false;
            SaveAveragePrices = projectTemplate.SaveAveragePrices;
            IsMultiSiteType = BestmixFormulaProjectSpecificType.IsMultiSiteType(projectTemplate.ProjectTypeName);
            IsBatchProjectType = BestmixFormulaProjectSpecificType.IsBatchProjectType(projectTemplate.ProjectTypeName);
            IsMultiDimensionType = BestmixFormulaProjectSpecificType.IsMultiDimensionType(projectTemplate.ProjectTypeName);
            AveragePriceList = projectTemplate.AveragePriceList;

            // IsMultiSiteType is cached but not passed on; only the five Apply flags and the batch
            // and multi-dimension types decide the usages.
            var usages = RecipeMultiblendMaterialsHelper.GetTabUsages(new TabUsageOptions
            {
                ApplyBinAllocation = ApplyBinAllocation,
                ApplyStock = ApplyStock,
                ApplyContractStock = ApplyContractStock,
                ApplyContract = ApplyContract,
                ApplyTransfer = ApplyTransfer,
                IsBatchProject = IsBatchProjectType,
                IsMultiDimension = IsMultiDimensionType
            });

            ConsumptionUsage = usages.ConsumptionUsage;
            MarketUsage = usages.MarketUsage;
            StockUsage = usages.StockUsage;
            ContractStockUsage = usages.ContractStockUsage;
            ContractUsage = usages.ContractUsage;
            BinAllocationUsage = usages.BinAllocationUsage;
        }

        public RecipeProjectTemplate ProjectTemplate => _sharedState.ProjectTemplate;

        /// <summary>
        /// Stored in the shared state, so every consumer of that state sees the same current
        /// dimension.
        /// </summary>
        public int CurrentDimensionId
        {
            get { return _sharedState.CurrentDimensionId; }
            set { _sharedState.CurrentDimensionId = value; }
        }

        public int FirstDimensionId
        {
            get => _sharedState.FirstDimensionId;
            set => _sharedState.FirstDimensionId = value;
        }

        public RecipeMultiblendMaterialTabUsage ConsumptionUsage { get; private set; }

        public RecipeMultiblendMaterialTabUsage MarketUsage { get; private set; }

        public RecipeMultiblendMaterialTabUsage StockUsage { get; private set; }

        public RecipeMultiblendMaterialTabUsage ContractStockUsage { get; private set; }

        public RecipeMultiblendMaterialTabUsage ContractUsage { get; private set; }

        public RecipeMultiblendMaterialTabUsage BinAllocationUsage { get; private set; }

        /// <summary>
        /// Recomputes the usages from the template now held by the shared state instead of the
        /// cached properties. The result follows that template even if it changed after
        /// ApplyProjectTemplate.
        /// </summary>
        public TabUsages MaterialsTabsUsages()
        {
            var applyStock = ProjectTemplate.ApplyStock ?? false;
            var applyContractStock = ProjectTemplate.ApplyContractStock ?? false;
            var applyContract = ProjectTemplate.ApplyContract ?? false;
            var applyBinAllocation = ProjectTemplate.ApplyBinAllocation ?? false;
            var applyTransfer = ProjectTemplate.ApplyTransfer ?? false;
            var isMultiDimensionType = BestmixFormulaProjectSpecificType.IsMultiDimensionType(ProjectTemplate.ProjectTypeName);
            var isBatchProjectType = BestmixFormulaProjectSpecificType.IsBatchProjectType(ProjectTemplate.ProjectTypeName);
            return RecipeMultiblendMaterialsHelper.GetTabUsages(new TabUsageOptions
            {
                ApplyStock = applyStock,
                ApplyContractStock = applyContractStock,
                ApplyContract = applyContract,
                ApplyBinAllocation = applyBinAllocation,
                ApplyTransfer = applyTransfer,
                IsBatchProject = isBatchProjectType,
                IsMultiDimension = isMultiDimensionType
            });
        }

        /// <summary>
        /// Any consumption usage that is not itself a consumption usage counts as market
        /// consumption.
        /// </summary>
        public bool IsMarketConsumption(RecipeMultiblendMaterialTabUsage consumptionUsage) => !consumptionUsage.IsConsumption();

        /// <summary>
        /// Uses freshly computed usages rather than the cached ConsumptionUsage property.
        /// </summary>
        public bool IsMarketConsumption() => IsMarketConsumption(this.MaterialsTabsUsages().ConsumptionUsage);

        public bool UsesLoadedResults => _sharedState.UsesLoadedResults;

        public RecipeMultiblendChangeManagement ChangeManagement => _sharedState.ChangeManagement;

        public BestmixFormulaOptimizationStatus ProjectOptimizationStatus => _sharedState.ProjectOptimizationStatus;

        public Task<int?> LockingGroupIdTask => _sharedState.EntityLockGroupIdTask;

        #endregion

        #region --- public methods ---

        public bool SharedStateHasBeenDisposed => _sharedState.IsDisposed;

        public Task AwaitSharedStateInitialization() => _sharedState.Initialize();

        public Task OnAfterEntityRefresh() => _sharedState.Reset();

        public Task OnAfterDimensionChange() => _sharedState.ResetAfterDimensionChange();

        /// <summary>
        /// Returns true only when the DataForOptimization phase was dirty and a sync ran. The flag
        /// is cleared only after the await completes, so a sync that throws leaves it set and the
        /// next call retries.
        /// </summary>
        public async Task<bool> SyncDataForOptimization()
        {
            var syncExecuted = false;

            if (ChangeManagement.ProjectPhase.IsDirty(FormulaProjectPhase.DataForOptimization))
            {
                // The wait cursor and busy indicator end as soon as the sync finishes, before the
                // dirty flag is cleared.
                using (_shellViewModel.WaitCursor.CreateWaitCursor())
                using (new BusyIndicator(_shellViewModel))
                {
                    await _sharedState.SyncDataForOptimization();
                }

                syncExecuted = true;

                ChangeManagement.ProjectPhase.ClearDirty(FormulaProjectPhase.DataForOptimization);
            }

            return syncExecuted;
        }

        /// <summary>
        /// Both formula lookups read from CurrentDimensionId, so they follow dimension changes made
        /// through this helper.
        /// </summary>
        public Task<FormulaData> GetMainFormulaByRecipeId(int recipeId) => _sharedState.Dimensions.GetMainFormulaByRecipeId(_shellViewModel.Entity, CurrentDimensionId, recipeId);

        public Task<List<FormulaData>> GetMainFormulas() => _sharedState.Dimensions.GetMainFormulas(_shellViewModel.Entity, CurrentDimensionId);

        /// <summary>
        /// Runs the update with the shared state passed through, then marks the entire project
        /// changed. It also forces a solver rebuild, which clears the solver model.
        /// </summary>
        public async Task UpdateContractAfterEdit(Contract contract)
        {
            await _shellViewModel.ExecuteSharedFunction(SharedFunction.UpdateContractInMultiblendSharedState, contract, new FunctionArgument { PassThroughObject = _sharedState });
            ChangeManagement.ProjectChanges.MakeDirty(FormulaProjectChanges.EntireProject);
            EnsureSolverStatusRebuild();
        }

        public List<int> GetDimensionIds() => _sharedState.Dimensions.GetDimensionIds;

        /// <summary>
        /// Uses the current dimension; the overload below takes an explicit dimension id.
        /// </summary>
        public HashSet<int> GetSiteIds(bool multiLevel, bool solutionAvailable) => GetSiteIds(multiLevel, solutionAvailable, CurrentDimensionId);

        public HashSet<int> GetSiteIds(bool multiLevel, bool solutionAvailable, int dimensionId) => _sharedState.Dimensions.GetSiteIds(_shellViewModel.Entity, dimensionId, multiLevel, solutionAvailable);

        public List<RecipeMultiblendSnapshotContext> GetSnapshotContexts() => _sharedState.Snapshots.SnapshotContexts;

        /// <summary>
        /// Replaces a null argument with a new one. A caller's argument is changed in place,
        /// because PassThroughObject is overwritten with the shared state. The entity is always the
        /// function's main argument.
        /// </summary>
        public async Task<FunctionResponse> ExecuteFunctionPassingSharedState(NorrorelSharedFunction sharedFunction, FunctionArgument arg = null)
        {
            if (arg == null)
                arg = new FunctionArgument();

            var useArgument = _shellViewModel.Entity;
            arg.PassThroughObject = _sharedState;
            return await _shellViewModel.ExecuteSharedFunction(sharedFunction, useArgument, arg);
        }

        /// <summary>
        /// Here the configuration is the main argument, and the entity travels as JSON inside the
        /// function argument next to the shared state.
        /// </summary>
        public async Task<FunctionResponse> ExportMultiblendPassingSharedState(Configuration configuration, NorrorelSharedFunction sharedFunction)
        {
            var arg = new FunctionArgument();
            arg.Json = _shellViewModel.Entity.ToJson();
            arg.PassThroughObject = _sharedState;
            return await _shellViewModel.ExecuteSharedFunction(sharedFunction, configuration, arg);
        }

        public async Task<ExternalConstraint> GetExternalConstraint(int id)
        {
            // Awaits shared state initialization before the lookup, so callers need not call
            // AwaitSharedStateInitialization first.
            await _sharedState.Initialize();

            var constraint = _sharedState.ExternalConstraintsById.GetValueForKey(id);

            // A lookup that yields null throws KeyNotFoundException instead of returning null.
            if (constraint == null)
            {
                throw new KeyNotFoundException($"External constraint with id {id}");
            }

            return constraint;
        }

        /// <summary>
        /// Chooses which list to clear. Multi-dimension projects, or templates that apply stock or
        /// contract stock, use MaterialConstraints; all others use MaterialMarketConstraints. Each
        /// call clears exactly one of the two lists.
        /// </summary>
        public void ClearVisualSumExtrema()
        {
            // The template flags are nullable, so "== true" treats null as false.
            if (_shellViewModel.Entity.IsMultiDimension || _sharedState.ProjectTemplate.ApplyStock == true || _sharedState.ProjectTemplate.ApplyContractStock == true)
            {
                foreach (var item in _shellViewModel.Entity.MaterialConstraints)
                {
                    item.VisualSumMaxima = null;
                    item.VisualSumMinima = null;
                }
            }
            else
            {
                foreach (var item in _shellViewModel.Entity.MaterialMarketConstraints)
                {
                    item.VisualSumMaxima = null;
                    item.VisualSumMinima = null;
                }
            }
        }

        /// <summary>
        /// Returns null when the recipe was optimized as singleblend, when its formula is not of
        /// the multiblend optimization type, or when no forecast value is found. Otherwise it
        /// divides the cost by the forecast's visual value: a visual cost of 500 with a visual
        /// value of 20 gives 25.
        /// </summary>
        public async Task<double?> CalculateVisualStdCostPerUnit(double visualCostPerUnit, int mainRecipeId)
        {
            if (RecipeIdsOptimizedAsSingleblend.Contains(mainRecipeId))
            {
                return null;
            }

            // The formula is looked up in the mapped dimension, while the forecast below is read
            // for the current dimension itself.
            var mappedDimensionId = new RecipeMultiblendDimensionHelper(Entity).GetMappedDimensionId(_sharedState.CurrentDimensionId);

            if (Entity.Formulas.Find(NorrorelTypedId.Create(BestmixDomainType.Recipe, mainRecipeId), mappedDimensionId).OptimizationTypeName != BestmixMultiblendOptimizationType.Multiblend.Name)
            {
                return null;
            }

            // When ForecastList is null, the null-conditional chain leaves forecastValue null, and
            // the division then returns null.
            var forecastValue = (await _sharedState.Dimensions.GetDimensionData(_sharedState.CurrentDimensionId)).ForecastList?.ForecastValues
                .Find(BestmixDomainType.Recipe.Name, mainRecipeId);

            return visualCostPerUnit / forecastValue?.VisualValue;
        }

        public void CleanUp()
        {
            // The pending release is cancelled before the shared state is disposed, so FreeModel
            // cannot touch the state afterwards through its token check.
            AbortScheduleFreeModel();
            _sharedState.SyncDataForOptimizationFailed -= HandleErrors;
            _sharedState.Dispose();
        }

        public NorrorelUserSettingKey GetOrCreateUserTemplateKey(NorrorelUserSettingKey userSettingKey)
        {
            // Builds a key per project template under the RecipeMultiblend category. For example,
            // a key named Grid and template id 7 give "Grid_7_" followed by the project template
            // type name.
            return NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.RecipeMultiblend, $"{userSettingKey.Name}_{_sharedState.ProjectTemplate.Id}_{BestmixDomainType.RecipeProjectTemplate.Name}");
        }

        /// <summary>
        /// Only marks Restart; unlike EnsureSolverStatusRebuild, it keeps the solver model.
        /// </summary>
        public void EnsureSolverStatusRestart() =>
            ChangeManagement.SolverStatus.MakeDirty(MultiblendSolverStatus.Restart);

        /// <summary>
        /// Marks Rebuild and drops the solver model in the same step, so a later solve has to build
        /// the model again.
        /// </summary>
        public void EnsureSolverStatusRebuild()
        {
            ChangeManagement.SolverStatus.MakeDirty(MultiblendSolverStatus.Rebuild);
            ClearSolverModel();
        }

        public OptimizationType GetSoverModelOptimizationType()
        {
            return _sharedState.GetSolverModelOptimizationType();
        }

        public void OnResetSnapshots()
        {
            ResetSnapshots?.Invoke(this, EventArgs.Empty);
        }

        public void OnRemoveSnapshots()
        {
            RemoveSnapshots?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region --- public methods - previous solution ---

        public bool HasPreviousSolutionData => _sharedState.PreviousSolutionData.HasPreviousSolutionData;

        internal async Task KeepPreviousSolution(PreviousSolutionReason previousSolutionReason) => await _shellViewModel.KeepPreviousSolution(previousSolutionReason);

        #endregion

        #region --- public methods - (solver) model ---

        /// <summary>
        /// Restarts the countdown on each call. Any pending release is cancelled first, and a new
        /// one starts only if a solver model exists. FreeModel is not awaited, so it runs on its
        /// own and reports nothing back.
        /// </summary>
        public void ScheduleFreeModel()
        {
            AbortScheduleFreeModel();

            if (_sharedState.SolverModel != null)
            {
                _cancellationTokenFreeModel = new CancellationTokenSource();
                FreeModel(_cancellationTokenFreeModel.Token);
            }
        }

        /// <summary>
        /// After the delay, marks the solver for rebuild, which clears the model. The Restart flag
        /// is read before that and cleared afterwards if it was clean, so its earlier state is
        /// kept.
        /// </summary>
        private async Task FreeModel(CancellationToken token)
        {
            // Cancelling during the delay makes Task.Delay throw. The catch swallows that and
            // every other exception, because no caller awaits this task.
            try
            {
                // Skips the delay if cancellation already happened before the task started.
                if (!token.IsCancellationRequested)
                {
                    await Task.Delay(TimeSpan.FromSeconds(_freeModelTimeoutSeconds), token);
                }

                // Covers a cancellation that arrives just after the delay ends but before the
                // update runs.
                if (!token.IsCancellationRequested)
                {
                    // Dispatcher.Invoke runs the change-management update on the application's
                    // dispatcher thread and blocks until it finishes.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        var wasDirty = ChangeManagement.SolverStatus.IsDirty(MultiblendSolverStatus.Restart);

                        EnsureSolverStatusRebuild();

                        if (!wasDirty)
                        {
                            // Do not schedule a restart that was not scheduled before
                            ChangeManagement.SolverStatus.ClearDirty(MultiblendSolverStatus.Restart);
                        }
                    });
                }
            }
            catch
            {
                // Ignore error
            }
        }

        public void ClearSolverModel()
        {
            _sharedState.ClearSolverModel();
        }

        /// <summary>
        /// Does nothing when no release is pending, so it can be called repeatedly, as
        /// ScheduleFreeModel and CleanUp do.
        /// </summary>
        public void AbortScheduleFreeModel()
        {
            if (_cancellationTokenFreeModel != null)
            {
                _cancellationTokenFreeModel.Cancel();
                _cancellationTokenFreeModel.Dispose();
                _cancellationTokenFreeModel = null;
            }
        }

        #endregion

        #region --- public methods - overview tab ---

        /// <summary>
        /// Starts empty, so CanEditMainFormula returns false for every recipe until
        /// SetOverviewRowsDict has been called.
        /// </summary>
        private Dictionary<int, RecipeMultiblendRecipeOverviewRow> _overviewRowsByRecipeId = new Dictionary<int, RecipeMultiblendRecipeOverviewRow>();

        public void SetOverviewRowsDict(RecipeMultiblendRecipeOverviewRowCollection overviewRows)
        {
            // Replaces the whole dictionary. ToDictionary throws if two rows share an Id.
            _overviewRowsByRecipeId = overviewRows.ToDictionary(x => x.Id);
        }

        /// <summary>
        /// A recipe can be edited only if its overview row exists, the recipe is not in production,
        /// and its visual status is neither Loaded nor NotLoaded.
        /// </summary>
        public bool CanEditMainFormula(IMultiblendRecipeRow recipe)
        {
            if (recipe == null)
                return false;

            var overviewRow = _overviewRowsByRecipeId.GetValueOrDefault(recipe.Id);

            if (overviewRow == null)
            {
                return false;
            }

            return !overviewRow.InProduction
                   && (overviewRow.VisualOptimizationStatusName != MultiblendFormulaVisualOptimizationStatus.Loaded.Name)
                   && (overviewRow.VisualOptimizationStatusName != MultiblendFormulaVisualOptimizationStatus.NotLoaded.Name);
        }

        /// <summary>
        /// Stops with a warning when an analysis site is set. When CanEditMainFormula is false, it
        /// returns without any message. Otherwise it fetches the edit data, shows the dialog, and
        /// writes back a confirmed recipe through a shared function before notifying the shell.
        /// </summary>
        public async Task EditMainFormula(ViewModelBase owner, INorrorelGridContext ownerGrid, IMultiblendRecipeRow recipeRow, int? nutrientSelectionTableIdOverride = null)
        {
            if (Entity.AnalysisSiteId != null)
            {
                owner.DialogProvider.ShowMessageBox(owner, BestmixToken.ErrMsg_EditFormulaNotWhenAnalysisForSite.WithParams(Entity.ForFormulaType.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization(), BestmixToken.Field_AnalysisSite.TokenTranslatedValue),
                    BestmixToken.Button_Edit_WithParams.WithParams(Entity.ForFormulaType.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()), MsgBoxButton.OK, MsgBoxImage.Warning);
                return;
            }

            using (new BusyIndicator(owner, ownerGrid))
            {
                if (CanEditMainFormula(recipeRow))
                {
                    // The argument carries the formula typed id, the recipe id and the
                    // CompareWithPreviousSolution flag.
                    var response = await ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendGetDataForEditRecipe,
                        new FunctionArgument().WithTypedId(recipeRow.FormulaTypedId).WithInt(recipeRow.Id).WithBool(Entity.CompareWithPreviousSolution));
                    var result = response.Result.Json.FromJson<RecipeMultiblendGetDataForEditRecipeResult>();
                    // ForecastValue gets the raw value. When that value is present,
                    // ForecastValueOnTop.VisualValue gets it converted from the base unit into the
                    // working data set's unit system and consumption weight unit.
                    result.InitializedRecipe.ForecastValue = result.RecipeMultiblendForecastValue;
                    if (result.RecipeMultiblendForecastValue != null)
                    {
                        var units = owner.SharedBusinessServices.ListObjectCache.Get<ListUnit>().ToList();
                        var ws = new WorkingDataSet(owner.ClientContext);
                        var converter = new UnitConverterConsumption(ws.UnitSystem, ws.ConsumptionWeightUnitId, units);
                        result.InitializedRecipe.ForecastValueOnTop.VisualValue = converter.ConvertValueFromBaseToUnitSystem(result.RecipeMultiblendForecastValue);
                    }

                    var recipeVersions = await RecipeVersionHelper.GetRecipeVersionIds(result.InitializedRecipe.Id, owner.SharedBusinessServices);
                    Recipe updatedRecipe;

                    // The nutrient selection table override reaches the dialog only when comparing
                    // with the previous solution; otherwise the dialog gets null.
                    if (Entity.CompareWithPreviousSolution)
                    {
                        updatedRecipe = await ShowEditDialog(owner, ownerGrid, FormulaOpenedFrom.Multiblend_MainRecipe, result.InitializedRecipe, result.RecipeTemplate, recipeVersions, nutrientSelectionTableIdOverride);
                    }
                    else
                    {
                        updatedRecipe = await ShowEditDialog(owner, ownerGrid, FormulaOpenedFrom.Multiblend_MainRecipe, result.InitializedRecipe, result.RecipeTemplate, recipeVersions);
                    }

                    if (updatedRecipe != null)
                    {
                        // Marks composition, ingredients, nutrients and formula values as changed
                        // for this row before the edited recipe is applied.
                        _shellViewModel.UpdateFormulaChanges(recipeRow.Id, true, FormulaChanges.Composition | FormulaChanges.Ingredients | FormulaChanges.Nutrients | FormulaChanges.FormulaValues);

                        await ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendApplyDataFromEditMainRecipe,
                            (CustomFunctionArgument)new RecipeMultiblendApplyDataFromEditMainRecipeArg(updatedRecipe));

                        await _shellViewModel.OnAfterFormulaEdited(recipeRow.FormulaTypedId);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the edited entity when the dialog is confirmed. It returns null when the dialog
        /// is cancelled, and also when snapshots exist, the ingredient or product set changed, and
        /// the user declines deleting them.
        /// </summary>
        public async Task<Recipe> ShowEditDialog(ViewModelBase owner, INorrorelGridContext ownerGrid, FormulaOpenedFrom formulaOpenedFrom, Recipe initializedRecipe, RecipeTemplate recipeTemplate, List<int> recipeVersions, int? nutrientSelectionTableIdOverride = null)
        {
            Recipe result;
            RecipeEditViewModel viewModel;

            // The busy indicator covers only building the dialog view model and ends before the
            // dialog opens.
            using (new BusyIndicator(owner, ownerGrid))
            {
                viewModel = new RecipeMultiblendRecipeEditDialogViewModel(recipeTemplate, initializedRecipe, formulaOpenedFrom, Entity, this, nutrientSelectionTableIdOverride, recipeVersions)
                {
                    TabManager = _shellViewModel.TabManager
                };
            }

            // Ids are captured before the dialog opens so that changes to the ingredient and
            // product sets can be detected after it closes.
            var originalIngredientIds = initializedRecipe.MaterialConstraints.Where(x => x.IsIngredient).Select(x => x.Id).ToHashSet();
            var originalProductIds = initializedRecipe.MaterialConstraints.Where(x => x.IsProduct).Select(x => x.Id).ToHashSet();

            if (await owner.DialogProvider.ShowWindow(viewModel, true, owner))
            {
                if (GetSnapshotContexts().Count != 0)
                {
                    var ingredientIds = viewModel.Entity.MaterialConstraints.Where(x => x.IsIngredient).Select(x => x.Id).ToHashSet();
                    var productIds = viewModel.Entity.MaterialConstraints.Where(x => x.IsProduct).Select(x => x.Id).ToHashSet();

                    // SetEquals alone decides; the count check only answers sooner. For example,
                    // {1,2} edited to {1,3} has equal counts, but SetEquals is false, so the
                    // snapshots must go.
                    var removeAllIngredientsSnapshots = originalIngredientIds.Count != ingredientIds.Count || !originalIngredientIds.SetEquals(ingredientIds);
                    var removeAllProductsSnapshots = originalProductIds.Count != productIds.Count || !originalProductIds.SetEquals(productIds);

                    if (removeAllIngredientsSnapshots || removeAllProductsSnapshots)
                    {
                        // Any result other than true counts as No.
                        if (owner.DialogProvider.ShowMessageBox(
                                owner,
                                BestmixToken.MsgBox_AllPreviousSnapshotsWillBeDeleted,
                                BestmixToken.MsgBox_DeleteSnapshotsTitle,
                                MsgBoxButton.YesNo,
                                MsgBoxImage.Warning) ==
                            true)
                        {
                            OnRemoveSnapshots();
                        }
                        else
                        {
                            // Declining keeps the snapshots but throws away the confirmed edit, so
                            // EditMainFormula applies nothing.
                            return null;
                        }
                    }
                }

                result = viewModel.Entity;
            }
            else
            {
                // Cancelling drops the recipe from the singleblend set, so
                // CalculateVisualStdCostPerUnit computes its cost again.
                RecipeIdsOptimizedAsSingleblend.Remove(initializedRecipe.Id);
                result = null;
            }

            return result;
        }

        #endregion
    }
}
