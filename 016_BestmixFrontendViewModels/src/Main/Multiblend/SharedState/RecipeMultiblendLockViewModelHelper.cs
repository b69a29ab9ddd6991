/*
 * Manages entity locks for a multiblend recipe edit view. It asks the server for a lock group on
 * the edited entity, shows a multi-user data control dialog when other lock groups conflict, and
 * closes the shell view model when editing cannot go on. Each entry point stores its running work
 * in _lockHandlingTask, so later calls await earlier lock handling before they read _closeIsForced
 * or the shared conflicting lock groups. The lock group id is published to the shared state as a
 * task, so later calls that add, remove or release locks wait for group creation without starting
 * it again.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.FunctionArguments.EntityLocks;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Main.Multiblend;
using Bestmix.Domain.Dtos;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;

public class RecipeMultiblendLockViewModelHelper
{
    private readonly RecipeMultiblendEditViewModel _shellViewModel;
    private readonly RecipeMultiblendSharedState _sharedState;
    /// <summary>
    /// Holds the latest lock handling work. It starts completed, so awaiting it before any entry
    /// point has run returns at once.
    /// </summary>
    private Task _lockHandlingTask;
    /// <summary>
    /// Set once a conflict forces the view to close. Later dialog checks then return early, and
    /// RemoveLockGroups skips waiting and syncing.
    /// </summary>
    private bool _closeIsForced;

    public RecipeMultiblendLockViewModelHelper(RecipeMultiblendEditViewModel shellViewModel, RecipeMultiblendSharedState sharedState)
    {
        _shellViewModel = shellViewModel;
        _sharedState = sharedState;
        _lockHandlingTask = Task.CompletedTask;
        _closeIsForced = false;
    }

    /// <summary>
    /// The internal method reads _lockHandlingTask at its first await, before this assignment
    /// replaces it. Each call therefore waits for the previous one, and the calls run in sequence.
    /// </summary>
    public void CreateLockGroupAndShowMudcOnConflictingLocks() =>
        _lockHandlingTask = CreateLockGroupAndShowMudcOnConflictingLocksInternal();

    public void ShowMudcAndForceCloseOnConflictingLocks() =>
        _lockHandlingTask = ShowMudcAndForceCloseOnConflictingLocksInternal();

    /// <summary>
    /// The same task is stored and returned, so the caller and later entry points all wait on one
    /// dialog run.
    /// </summary>
    public Task<bool> ShowMudcOnConflictingLocks(EntityLockActionType actionType)
    {
        var showTask = ShowMudcOnConflictingLocksInternal(actionType);
        _lockHandlingTask = showTask;
        return showTask;
    }

    public async Task<bool> IsCloseForcedBecauseOfLock()
    {
        await _lockHandlingTask;
        return _closeIsForced;
    }

    public async Task RemoveLockGroups()
    {
        // After a forced close, the pending handling and the data sync are not awaited, and only
        // the lock group is released.
        if (!_closeIsForced)
        {
            await _lockHandlingTask;
            await _sharedState.SyncDataForOptimization();
        }

        var lockGroupId = await _sharedState.EntityLockGroupIdTask;
        // A null id means no group was acquired, so the remove call is skipped.
        if (lockGroupId.HasValue)
            await _shellViewModel.ExecuteFunction(ApiFunction.RemoveLockGroups, new User(), new RemoveLockGroupsArgs(new List<int> { lockGroupId.Value }));
    }

    private async Task CreateLockGroupAndShowMudcOnConflictingLocksInternal()
    {
        if (!EntityLockHelper.ShouldLockEntities(_shellViewModel.Entity, _shellViewModel.Permissions, _shellViewModel.IsViewMode))
            return;

        var createLockTask = CreateLockGroup();
        // The id task is published before creation is awaited, so other callers share this one
        // server request instead of starting another.
        _sharedState.EntityLockGroupIdTask = GetLockGroup(createLockTask);
        var tryCreateResult = await createLockTask;

        if (!tryCreateResult.EntitiesLocked)
        {
            // This flag is set before the dialog, so calls already chained behind this task see it
            // and return early.
            _closeIsForced = true;
            var info = new MultiUserDataControlInfo(EntityLockActionType.EditingProject, tryCreateResult.ConflictingLockGroups);
            var viewModel = new MultiUserDataControlViewModel(info);
            await _shellViewModel.DialogProvider.ShowDialog(viewModel, _shellViewModel);
            await _shellViewModel.TryCloseAsync();
        }
    }

    /// <summary>
    /// Gives AcquiredLockGroupId from the creation result. It is null when the server acquired no
    /// group.
    /// </summary>
    private async Task<int?> GetLockGroup(Task<TryCreateLockGroupResult> result) => (await result).AcquiredLockGroupId;

    private async Task<TryCreateLockGroupResult> CreateLockGroup()
    {
        // Requests one lock group holding only the edited entity under the EditingProject action,
        // then deserializes the JSON result.
        var tryCreateResultString = (await _shellViewModel.ExecuteFunction(ApiFunction.TryCreateLockGroup, new User(), new TryCreateLockGroupArgs(EntityLockActionType.EditingProject.Name, new List<NorrorelTypedId> { _shellViewModel.Entity.GetTypedId() }))).Result.Json;
        return tryCreateResultString.FromJson<TryCreateLockGroupResult>()!;
    }

    private async Task ShowMudcAndForceCloseOnConflictingLocksInternal()
    {
        await _lockHandlingTask;
        await _sharedState.SyncDataForOptimization();

        if (_closeIsForced)
            return;

        // Conflicts are read only after the sync, so they reflect the shared state's latest data.
        if (_sharedState.ConflictingLockGroups.Any())
        {
            _closeIsForced = true;
            var info = new MultiUserDataControlInfo(EntityLockActionType.EditingProject, _sharedState.ConflictingLockGroups);
            var mudcViewModel = new MultiUserDataControlViewModel(info);
            await _shellViewModel.DialogProvider.ShowDialog(mudcViewModel, _shellViewModel);
            // The conflicts are cleared after the dialog, so a later check does not show the same
            // groups again.
            _sharedState.ConflictingLockGroups.Clear();

            // Daten koennen durch fehlende Locks nicht gespeichert werden
            _shellViewModel.ApiClient.ResetPendingChangesCheckpoint<RecipeMultiblend>(_shellViewModel.Entity);
            await _shellViewModel.TryCloseAsync();
        }
    }

    /// <summary>
    /// Returns true only when a dialog was shown. It returns false when a close was already forced
    /// or no conflicts exist.
    /// </summary>
    private async Task<bool> ShowMudcOnConflictingLocksInternal(EntityLockActionType actionType)
    {
        await _lockHandlingTask;
        await _sharedState.SyncDataForOptimization();

        if (_closeIsForced)
            return false;

        if (_sharedState.ConflictingLockGroups.Any())
        {
            var info = new MultiUserDataControlInfo(actionType, _sharedState.ConflictingLockGroups);
            var mudcViewModel = new MultiUserDataControlViewModel(info);
            await _shellViewModel.DialogProvider.ShowDialog(mudcViewModel, _shellViewModel);
            _sharedState.ConflictingLockGroups.Clear();
            return true;
        }

        return false;
    }

    public async Task<LockResult> AddFixedSubRecipeLocksForPostProcessingOrShowMdc(List<NorrorelTypedId> fixedSubRecipeIds, INorrorelViewModel dialogOwner)
    {
        // For example, an empty id list or a missing lock group returns EntitiesLocked without any
        // server call.
        if (!fixedSubRecipeIds.Any())
            return LockResult.EntitiesLocked;

        var lockGroupId = await _sharedState.EntityLockGroupIdTask;
        if (!lockGroupId.HasValue)
            return LockResult.EntitiesLocked;

        var addLocksRaw = (await _shellViewModel.ExecuteFunction(ApiFunction.TryAddLocksToGroup,
            new User(),
            new TryAddLocksToGroupArgs(lockGroupId.Value, fixedSubRecipeIds))).Result.Json;

        var result = addLocksRaw.FromJson<TryAddLocksToGroupResult>();
        if (result.EntitiesLocked)
            return LockResult.EntitiesLocked;

        // On conflict, the dialog is owned by dialogOwner rather than the shell, and the caller is
        // told to cancel its action.
        var info = new MultiUserDataControlInfo(EntityLockActionType.PostProcessing, result.ConflictingLockGroups);
        await _shellViewModel.DialogProvider.ShowDialog(new MultiUserDataControlViewModel(info), dialogOwner);
        return LockResult.CancelCurrentAction;
    }

    /// <summary>
    /// Releases the ids that AddFixedSubRecipeLocksForPostProcessingOrShowMdc added. Like that
    /// method, it does nothing for an empty list or a missing group.
    /// </summary>
    public async Task RemoveFixedSubRecipeLocksAfterPostProcessing(List<NorrorelTypedId> fixedSubRecipeIds)
    {
        if (!fixedSubRecipeIds.Any())
            return;

        var lockGroupId = await _sharedState.EntityLockGroupIdTask;
        if (!lockGroupId.HasValue)
            return;

        await _shellViewModel.ExecuteFunction(ApiFunction.RemoveLocksFromGroup,
            new User(),
            new RemoveLocksFromGroupArgs(lockGroupId.Value, fixedSubRecipeIds));
    }
}
