/*
 * Keeps the state one multiblend recipe session shares across dimensions and sites: snapshots,
 * dimension and formula data, change tracking, the solver model and a queue of data-loading tasks.
 * Initialize awaits the task registered by AddInitializeTask. SyncDataForOptimization awaits every
 * task queued by AddDataTask, raises SyncDataForOptimizationFailed if any response fails, and
 * empties the queue. A one-slot semaphore serializes all queue access. The three reset methods
 * clear progressively less state.
 */
namespace Bestmix.Domain.Dtos.Multiblend;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainInterfaces;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.Trackers.Multiblend;
using Bestmix.Optimization.Solvers;

public class RecipeMultiblendSharedState : ICanSyncDataForOptimization, IDisposable
{
    private readonly SemaphoreSlim _dataTasksLock;
    private readonly List<Task<FunctionResponse>> _getDataTasks;
    /// <summary>
    /// AddConflictingLockGroups deduplicates this list by Id, and no reset method clears it.
    /// </summary>
    public List<EntityLockGroup> ConflictingLockGroups { get; } = new();
    /// <summary>
    /// Reset nulls this, so AddInitializeTask must run again before the next Initialize.
    /// </summary>
    private Task _initializeTask;

    public RecipeMultiblendSharedState(
        int dryMatterId,
        List<ListSite> listSites,
        Dictionary<int, ListNutrient> listNutrientsById
    )
    {
        DryMatterId = dryMatterId;
        SiteHierarchyHelper = HierarchyHelper.Create(listSites);
        ListNutrientsById = listNutrientsById;
        Snapshots = new RecipeMultiblendSnapshots();
        PreviousSolutionData = new RecipeMultiblendPreviousSolutionData();
        Dimensions = new RecipeMultiblendDimensions(this, SiteHierarchyHelper);
        GlobalFormulaRelatedData = new RecipeMultiblendFormulaRelatedData(SiteHierarchyHelper);
        ChangeManagement = new RecipeMultiblendChangeManagement();
        ProjectOptimizationStatus = BestmixFormulaOptimizationStatus.Loaded;

        _dataTasksLock = new SemaphoreSlim(1);
        _getDataTasks = new List<Task<FunctionResponse>>();
        // A completed task with a null id, so awaiting it before any lock group exists returns at
        // once.
        EntityLockGroupIdTask = Task.FromResult<int?>(null);
        ConvertProductMastersLock = new SemaphoreSlim(1);

        SolverModel = null;
    }

    public int DryMatterId { get; }
    public bool IsInitialized { get; set; }
    public bool DuringInitialLoad { get; set; }
    public bool UsesLoadedResults { get; set; }
    public bool SideLoadHistoricalAnalysisForMainProducts { get; set; }
    public int CurrentDimensionId { get; set; }
    public int FirstDimensionId { get; set; }
    public RecipeMultiblendSnapshots Snapshots { get; private set; }
    public RecipeMultiblendDimensions Dimensions { get; private set; }
    public RecipeMultiblendFormulaRelatedData GlobalFormulaRelatedData { get; private set; }
    public RecipeMultiblendPreviousSolutionData PreviousSolutionData { get; private set; }
    /// <summary>
    /// Assigned after construction and null until then, which is why Reset uses ?. on the two
    /// dictionaries.
    /// </summary>
    public RecipeProjectTemplate ProjectTemplate { get; set; } = null!;
    public Dictionary<int, NutrientSelectionTable> NutrientSelectionTablesById { get; set; } = null!;
    public ConcurrentDictionary<int, ExternalConstraint> ExternalConstraintsById { get; set; } = null!;
    public Dictionary<int, Nutrient> NutrientsById { get; set; } = null!;
    public Dictionary<int, INutrient> INutrientsById { get; set; } = null!;
    public HierarchyHelper SiteHierarchyHelper { get; private set; }
    public Dictionary<int, ListNutrient> ListNutrientsById { get; private set; }
    public RecipeMultiblendChangeManagement ChangeManagement { get; private set; }
    public BestmixFormulaOptimizationStatus ProjectOptimizationStatus { get; set; }
    public Task<int?> EntityLockGroupIdTask { get; set; }
    public MultiblendLockMode MultiblendLockMode { get; private set; }
    public SemaphoreSlim ConvertProductMastersLock { get; }

    /// <summary>
    /// The mode can be set once between resets: Uninitialized is rejected, and so is any second
    /// assignment until Reset restores Uninitialized.
    /// </summary>
    public void SetEntityLockMode(MultiblendLockMode lockMode)
    {
        if (lockMode == MultiblendLockMode.Uninitialized)
        {
            throw new InvalidOperationException("Can not assign MultiblendLockMode.Uninitialized.");
        }

        if (MultiblendLockMode != MultiblendLockMode.Uninitialized)
        {
            throw new InvalidOperationException("Changing MultiblendLockMode after initialization is not supported.");
        }

        MultiblendLockMode = lockMode;
    }

    /// <summary>
    /// Later calls return at once until Reset clears IsInitialized; calling it after Reset without
    /// a new AddInitializeTask throws.
    /// </summary>
    public async Task Initialize()
    {
        if (IsInitialized)
        {
            return;
        }

        if (_initializeTask == null)
        {
            throw new InvalidOperationException("_initializeTask should have been added");
        }

        await _initializeTask;
        // Set only after the await; if the task faults, the exception propagates, the flag stays
        // false and a later call awaits the same faulted task again.
        IsInitialized = true;
    }

    public event EventHandler<SyncDataForOptimizationFailedEventArgs> SyncDataForOptimizationFailed;

    /// <summary>
    /// Returns the responses, or an empty array when nothing is queued. The semaphore is held
    /// across the await, so an AddDataTask call made meanwhile waits, and its task is kept for the
    /// next sync instead of being cleared.
    /// </summary>
    public async Task<IEnumerable<FunctionResponse>> SyncDataForOptimization()
    {
        var result = new FunctionResponse[] { };
        await _dataTasksLock.WaitAsync();
        try
        {
            if (_getDataTasks.Any())
            {
                // WhenAll keeps the queue order; if a task throws, the exception propagates, the
                // queue is not cleared, and finally still releases the semaphore.
                result = await Task.WhenAll(_getDataTasks);
                // The event gets every response, successful ones included.
                if (result.Any(x => !x.Success))
                {
                    SyncDataForOptimizationFailed?.Invoke(
                        this,
                        new SyncDataForOptimizationFailedEventArgs(result)
                    );
                }

                _getDataTasks.Clear();
            }
        }
        finally
        {
            _dataTasksLock.Release();
        }

        return result;
    }

    /// <summary>
    /// Drops the queued tasks without awaiting or cancelling them; they keep running, but their
    /// responses are no longer collected.
    /// </summary>
    private async Task ClearPendingDataTasks()
    {
        await _dataTasksLock.WaitAsync();
        try
        {
            _getDataTasks.Clear();
        }
        finally
        {
            _dataTasksLock.Release();
        }
    }

    /// <summary>
    /// Only stores the task, replacing any earlier one; Initialize does the awaiting.
    /// </summary>
    public Task AddInitializeTask(Task initializeTask)
    {
        _initializeTask = initializeTask;
        return Task.CompletedTask;
    }

    public async Task AddDataTask(Task<FunctionResponse> dataTask)
    {
        await _dataTasksLock.WaitAsync();
        try
        {
            _getDataTasks.Add(dataTask);
        }
        finally
        {
            _dataTasksLock.Release();
        }
    }

    /// <summary>
    /// Clears per-load state for a new load. Left untouched: DryMatterId, the site hierarchy,
    /// ListNutrientsById, NutrientsById, ProjectTemplate, ConflictingLockGroups and
    /// EntityLockGroupIdTask.
    /// </summary>
    public async Task Reset()
    {
        await ClearPendingDataTasks();
        _initializeTask = null;
        IsInitialized = false;
        MultiblendLockMode = MultiblendLockMode.Uninitialized;
        UsesLoadedResults = false;
        ProjectOptimizationStatus = BestmixFormulaOptimizationStatus.Loaded;
        Snapshots = new RecipeMultiblendSnapshots();
        PreviousSolutionData = new RecipeMultiblendPreviousSolutionData();
        await Dimensions.Reset();
        NutrientSelectionTablesById?.Clear();
        ExternalConstraintsById?.Clear();
        ChangeManagement.Reset();
        GlobalFormulaRelatedData.Reset();
        ClearSolverModel();
    }

    /// <summary>
    /// Unlike Reset, keeps initialization, lock mode, previous solution data and the lookup tables,
    /// but still drops pending tasks, snapshots, dimension data and the solver model.
    /// </summary>
    public async Task ResetAfterDimensionChange()
    {
        await ClearPendingDataTasks();
        UsesLoadedResults = false;
        ProjectOptimizationStatus = BestmixFormulaOptimizationStatus.Loaded;
        Snapshots = new RecipeMultiblendSnapshots();
        await Dimensions.Reset();
        ChangeManagement.ResetAfterDimensionChange();
        GlobalFormulaRelatedData.ResetAfterDimensionChange();
        ClearSolverModel();
    }

    /// <summary>
    /// Touches only change tracking and formula data; tasks, snapshots and the solver model stay as
    /// they are.
    /// </summary>
    public void ResetAfterLoadResults()
    {
        ChangeManagement.ResetAfterLoadResults();
        GlobalFormulaRelatedData.ResetAfterLoadResults();
    }

    /// <summary>
    /// The solver is told to clear its model before the reference is dropped.
    /// SolverModelOptimizationType is not cleared, so GetSolverModelOptimizationType keeps
    /// reporting the last type.
    /// </summary>
    public void ClearSolverModel()
    {
        SolverModel?.Solver?.ClearModel();
        SolverModel = null;
        SolverSolution = null;
        GlobalConsumptionMaterialDatas = null;
        GlobalConstraintsAsConstraint = null;
        Dimensions.ClearSolverModel();
    }

    /// <summary>
    /// Returns the enum default when no model has ever been set.
    /// </summary>
    public OptimizationType GetSolverModelOptimizationType()
    {
        return SolverModelOptimizationType.GetValueOrDefault();
    }

    /// <summary>
    /// Skips groups whose Id is already stored, but duplicates within the incoming list are all
    /// added: existing {1, 2} plus incoming {2, 3, 3} appends 3 twice.
    /// </summary>
    public void AddConflictingLockGroups(List<EntityLockGroup> conflictingLockGroups)
    {
        var existingIds = ConflictingLockGroups.Select(x => x.Id).ToHashSet();
        var newItems = conflictingLockGroups.Where(x => !existingIds.Contains(x.Id));
        ConflictingLockGroups.AddRange(newItems);
    }

    public SolverModel SetSolverModel(
        SolverModel solverModel,
        OptimizationType optimizationType
    )
    {
        SolverModel = solverModel;
        SolverModelOptimizationType = optimizationType;
        return solverModel;
    }

    public SolverModel? SolverModel { get; set; }
    public SolverSolution? SolverSolution { get; set; }
    public OptimizationType? SolverModelOptimizationType { get; private set; }
    public bool SensitivityCalculated { get; set; }
    public List<MultiblendOptimizerGlobalConsumptionMaterialData>? GlobalConsumptionMaterialDatas { get; set; }
    public Dictionary<SolverVariable, SolverConstraint>? GlobalConstraintsAsConstraint { get; set; }
    public bool IsDisposed { get; private set; }

    ~RecipeMultiblendSharedState()
    {
        Dispose(false);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// IsDisposed makes repeated calls do nothing. ClearSolverModel runs before the fields are
    /// nulled because it calls into Dimensions.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (IsDisposed)
        {
            return;
        }

        if (disposing)
        {
            _getDataTasks.Clear();
        }

        ClearSolverModel();
        Dimensions = null!;
        Snapshots = null!;
        NutrientSelectionTablesById = null!;
        ExternalConstraintsById = null!;
        NutrientsById = null!;
        SiteHierarchyHelper = null!;
        ListNutrientsById = null!;
        GlobalFormulaRelatedData = null!;
        ChangeManagement = null!;

        IsDisposed = true;
    }

    public bool ProcessValuesFromEquation { get; set; }
}
