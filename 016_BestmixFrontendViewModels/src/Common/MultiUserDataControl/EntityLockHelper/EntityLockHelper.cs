/*
 * Manages server-side entity locks for one editing session. A lock group is created on the server
 * for a set of entities; later calls add locks to that group or remove them, and UnlockEntityGroup
 * releases the group. The group id is kept as a pending task, so callers can go on while creation
 * is still running, and the add, remove and unlock calls await it. When the server reports
 * conflicting lock groups or changed entities, a multi-user data control dialog or a message box
 * is shown, and the caller is told to cancel or to switch to view mode. The expected order is a
 * create call (or TransferLockGroupIdTask), then add, remove or id calls, then UnlockEntityGroup,
 * which resets the helper so that a new create is allowed.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Security;
using Bestmix.Domain;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.EntityLocks;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper
{
	public class EntityLockHelper
	{
		/// <summary>
		/// Pending lock group id. A null field means no group has been started. A null result means
		/// creation faulted or hit a conflict.
		/// </summary>
		private Task<int?> _getAcquiredLockGroupIdTask;
		private IWaitCursor WaitCursor => ViewModelBase.ApplicationServices?.WaitCursor;
		private INorrorelClientContext ClientContext => ViewModelBase.ApplicationServices?.ClientContext;
		private PermissionSet Permissions => ClientContext?.Permissions ?? PermissionSet.Unauthorized;
		/// <summary>
		/// Ids locked in the current group. FilterEntitiesToLock uses them to skip entities that
		/// are already locked, and RemoveUnneededLocksFromGroup uses them to work out removals.
		/// Entries are added only after the server confirms a lock, and the set is cleared on
		/// unlock.
		/// </summary>
		private readonly HashSet<NorrorelTypedId> _lockedEntityIds = new HashSet<NorrorelTypedId>();
		public IReadOnlyCollection<NorrorelTypedId> LockedEntityIds => _lockedEntityIds;
		private IListObjectCache ListObjectCache => ApiClient.ListObjectCache;
		private INorrorelApiClient ApiClient => NorrorelApplication.CurrentApplication.ApiClient;
		private IDialogProvider DialogProvider => ViewModelBase.ApplicationServices?.DialogProvider;

		public async Task<LockResult> CreateLockGroupOrShowMdc(EntityLockActionType actionType, List<NorrorelTypedId> entityIds, INorrorelViewModel dialogOwner)
		{
			// Precondition: no group may be in progress. A second create without UnlockEntityGroup
			// in between fails this check.
			Ensure.That(_getAcquiredLockGroupIdTask == null);
			var tryCreateLockGroupTask = TryCreateLockGroupInternal(actionType, entityIds);
			// The field is assigned before the await, so concurrent calls to
			// GetAcquiredLockGroupId or the add methods wait on the same creation. A faulted
			// creation yields null instead of rethrowing its exception.
			_getAcquiredLockGroupIdTask = tryCreateLockGroupTask.ContinueWith(task => task.IsFaulted ? null : (int?)task.Result.AcquiredLockGroupId);
			var tryCreateLockGroupResult = await tryCreateLockGroupTask;

			if (tryCreateLockGroupResult.EntitiesLocked)
			{
				return LockResult.EntitiesLocked;
			}

			// On conflict the field is replaced with a completed null, so later add calls return a
			// cancel result and unlock skips the server call. The field stays non-null, so
			// UnlockEntityGroup must still run before another create.
			_getAcquiredLockGroupIdTask = Task.FromResult(default(int?));
			var mdcInfo = new MultiUserDataControlInfo(actionType, tryCreateLockGroupResult.ConflictingLockGroups);
			await ShowMultiUserDataControl(mdcInfo, dialogOwner);
			return LockResult.CancelCurrentAction;
		}

		public async Task<LockResultWithViewMode> CreateLockGroupOrShowMdcWithViewMode(EntityLockActionType actionType, List<NorrorelTypedId> entityIds, INorrorelViewModel dialogOwner, bool withReadPermission = false)
		{
			Ensure.That(_getAcquiredLockGroupIdTask == null);
			var tryCreateLockGroupTask = TryCreateLockGroupInternal(actionType, entityIds, withReadPermission);
			_getAcquiredLockGroupIdTask = tryCreateLockGroupTask.ContinueWith(task => task.IsFaulted ? null : (int?)task.Result.AcquiredLockGroupId);
			var tryCreateLockGroupResult = await tryCreateLockGroupTask;

			if (tryCreateLockGroupResult.EntitiesLocked)
			{
				return LockResultWithViewMode.EntitiesLocked;
			}

			_getAcquiredLockGroupIdTask = Task.FromResult(default(int?));
			var mdcInfo = new MultiUserDataControlInfo(actionType, tryCreateLockGroupResult.ConflictingLockGroups);
			// A true dialog result maps to CloseEditView; false or any other result maps to
			// GoToViewMode.
			return await ShowMultiUserDataControlWithViewMode(mdcInfo, dialogOwner) ? LockResultWithViewMode.CloseEditView : LockResultWithViewMode.GoToViewMode;
		}

		public async Task<int> GetAcquiredLockGroupId()
		{
			Ensure.That(_getAcquiredLockGroupIdTask != null);
			// If no group was acquired the awaited value is null, and .Value throws
			// InvalidOperationException.
			return (await _getAcquiredLockGroupIdTask).Value;
		}

		public Task<LockResult> AddLocksToGroupOrShowMdc(EntityLockActionType action, List<NorrorelTypedId> entityIds, INorrorelViewModel dialogOwner, bool showMultiUserDataControl = true)
		{
			return AddLocksToGroupOrShowMdc(action, entityIds, null, dialogOwner, showMultiUserDataControl);
		}

		/// <summary>
		/// The timestamps are passed to the server with the lock request. Here the server can
		/// refuse with ChangedEntities as well as with conflicting lock groups.
		/// </summary>
		public async Task<LockResult> AddLocksToGroupOrShowMdc(EntityLockActionType action, List<NorrorelTypedId> entityIds, List<(NorrorelTypedId, string)> timestamps, INorrorelViewModel dialogOwner, bool showMultiUserDataControl = true)
		{
			Ensure.That(_getAcquiredLockGroupIdTask != null);
			var lockGroupId = await _getAcquiredLockGroupIdTask;
			if (lockGroupId == null)
			{
				return LockResult.CancelCurrentAction;
			}

			// Keeps only lockable domain types that are not yet locked here and for which the user
			// has update rights.
			var entitiesToLock = FilterEntitiesToLock(entityIds);

			if (!entitiesToLock.Any())
			{
				// When nothing new is left to lock, this counts as success and no server call is
				// made.
				return LockResult.EntitiesLocked;
			}

			var response = (await ApiClient.ExecuteFunction(ApiFunction.TryAddLocksToGroup, new User(), new TryAddLocksToGroupArgs(lockGroupId.Value, entitiesToLock, timestamps), null)).Result.Json;
			var tryAddLocksToGroupResult = response.FromJson<TryAddLocksToGroupResult>();

			if (tryAddLocksToGroupResult.EntitiesLocked)
			{
				entitiesToLock.ForEach(x => _lockedEntityIds.Add(x));
				return LockResult.EntitiesLocked;
			}

			if (showMultiUserDataControl)
			{
				// Changed entities take precedence over conflicts: an information message is shown
				// instead of the dialog, and it is not awaited.
				if (!tryAddLocksToGroupResult.ChangedEntities.IsNullOrEmpty())
				{
					ShowEntitiesChangedMessage(action, dialogOwner);
				}
				else
				{
					var mdcInfo = new MultiUserDataControlInfo(action, tryAddLocksToGroupResult.ConflictingLockGroups);
					await ShowMultiUserDataControl(mdcInfo, dialogOwner);
				}
			}

			// Returns cancel whether or not anything was shown, including when
			// showMultiUserDataControl is false.
			return LockResult.CancelCurrentAction;
		}

		public Task<LockResultWithViewMode> AddLocksToGroupOrShowMdcWithViewMode(EntityLockActionType action, List<NorrorelTypedId> entityIds, INorrorelViewModel dialogOwner)
		{
			return AddLocksToGroupOrShowMdcWithViewMode(action, entityIds, dialogOwner, false);
		}

		public async Task<LockResultWithViewMode> AddLocksToGroupOrShowMdcWithViewMode(EntityLockActionType action, List<NorrorelTypedId> entityIds, INorrorelViewModel dialogOwner, bool withReadPermission)
		{
			Ensure.That(_getAcquiredLockGroupIdTask != null);
			var lockGroupId = await _getAcquiredLockGroupIdTask;
			if (lockGroupId == null)
			{
				// With no group acquired, the caller is told to close the edit view.
				return LockResultWithViewMode.CloseEditView;
			}

			// When withReadPermission is true, the update-rights filter is skipped.
			var entitiesToLock = FilterEntitiesToLock(entityIds, withReadPermission);

			if (!entitiesToLock.Any())
			{
				return LockResultWithViewMode.EntitiesLocked;
			}

			var response = (await ApiClient.ExecuteFunction(ApiFunction.TryAddLocksToGroup, new User(), new TryAddLocksToGroupArgs(lockGroupId.Value, entitiesToLock), null)).Result.Json;
			var tryAddLocksToGroupResult = response.FromJson<TryAddLocksToGroupResult>();

			if (tryAddLocksToGroupResult.EntitiesLocked)
			{
				entitiesToLock.ForEach(x => _lockedEntityIds.Add(x));
				return LockResultWithViewMode.EntitiesLocked;
			}

			var mdcInfo = new MultiUserDataControlInfo(action, tryAddLocksToGroupResult.ConflictingLockGroups);
			return await ShowMultiUserDataControlWithViewMode(mdcInfo, dialogOwner) ? LockResultWithViewMode.CloseEditView : LockResultWithViewMode.GoToViewMode;
		}

		public async Task RemoveUnneededLocksFromGroup(List<NorrorelTypedId> locksToKeep)
		{
			Ensure.That(_getAcquiredLockGroupIdTask != null);
			// Set difference. For example, with {A, B, C} locked and {B} to keep, A and C are
			// removed.
			var locksToRemove = _lockedEntityIds.Except(locksToKeep).ToList();

			await RemoveLocks(locksToRemove);
		}

		public async Task RemoveLocks(List<NorrorelTypedId> locksToRemove)
		{
			// An empty list returns at once, without awaiting the group task or calling the
			// server.
			if (locksToRemove.Any())
			{
				var lockGroupId = await _getAcquiredLockGroupIdTask;
				await ApiClient.ExecuteFunction(ApiFunction.RemoveLocksFromGroup, new User(), new RemoveLocksFromGroupArgs(lockGroupId.Value, locksToRemove), null);
				// Ids are removed locally only after the server call returns; its result is not
				// inspected.
				locksToRemove.ForEach(x => _lockedEntityIds.Remove(x));
			}
		}

		public async Task UnlockEntityGroup()
		{
			Ensure.That(_getAcquiredLockGroupIdTask != null);
			var lockGroupId = await _getAcquiredLockGroupIdTask;

			// Skips the server call when creation failed or was replaced by a completed null on
			// conflict.
			if (lockGroupId != null)
			{
				await ApiClient.ExecuteFunction(ApiFunction.RemoveLockGroups, new User(), new RemoveLockGroupsArgs(new List<int>() { lockGroupId.Value }), null);
			}

			// Reset even when no group existed, which lets the next create pass its precondition.
			_getAcquiredLockGroupIdTask = null;
			_lockedEntityIds.Clear();
		}

		public async Task<bool> CheckForLockConflicts(EntityLockActionType action, List<NorrorelTypedId> entityTypedIds, INorrorelViewModel dialogOwner)
		{
			// Returns false with no server call when no id has a lockable type. Otherwise the full
			// list, non-lockable ids included, is sent to the server.
			if (!entityTypedIds.Where(DomainTypeNeedsToBeLocked).ToList().Any())
			{
				return false;
			}

			var response = (await ApiClient.ExecuteFunction(ApiFunction.GetConflictingEntityLockGroups, new User(), new GetConflictingEntityLockGroupsArgs(entityTypedIds), null)).Result.Json;
			var getConflictingEntityLockGroupsResult = response.FromJson<GetConflictingEntityLockGroupsResult>();

			if (getConflictingEntityLockGroupsResult.ConflictingLockGroups.Any())
			{
				var mdcInfo = new MultiUserDataControlInfo(action, getConflictingEntityLockGroupsResult.ConflictingLockGroups);
				await ShowMultiUserDataControl(mdcInfo, dialogOwner);
				// True means conflicts were shown to the user.
				return true;
			}

			return false;
		}

		public async Task ShowMultiUserDataControl(MultiUserDataControlInfo info, INorrorelViewModel dialogOwner)
		{
			// Resets the wait cursor so the modal dialog can be used while a busy cursor may still
			// be set.
			WaitCursor.ResetToNormalCursor();
			var mdcViewModel = new MultiUserDataControlViewModel(info);
			await DialogProvider.ShowDialog(mdcViewModel, dialogOwner);
		}

		public async Task<bool> ShowMultiUserDataControlWithViewMode(MultiUserDataControlInfo info, INorrorelViewModel dialogOwner)
		{
			WaitCursor.ResetToNormalCursor();
			var mdcViewModel = new MultiUserDataControlViewModelWithViewModeButton(info);
			var dialogResult = await DialogProvider.ShowDialog(mdcViewModel, dialogOwner);
			return dialogResult;
		}

		private void ShowEntitiesChangedMessage(EntityLockActionType entityLockActionType, INorrorelViewModel dialogOwner)
		{
			WaitCursor.ResetToNormalCursor();

			DialogProvider.ShowMessageBox(dialogOwner, BestmixToken.UILabel_MultiUserDataControl_ASubRecipeToLockWasChanged, MultiUserDataControlViewModel.CreateActionNotPossibleToken(entityLockActionType),
				MsgBoxButton.OK, MsgBoxImage.Information, false, false, MsgBoxResult.OK);
		}

		public static bool ShouldLockEntities(IDomainObject entity, PermissionSet permissionSet, bool isViewMode)
		{
			// View mode never locks. A new entity needs Create permission and an existing one
			// needs Update, and both require a lockable domain type.
			return !isViewMode && DomainTypeNeedsToBeLocked(entity.GetTypedId()) &&
				(entity?.IsNew == true ? permissionSet.HasDataPermission(entity, EntityPermission.Create) : permissionSet.HasDataPermission(entity, EntityPermission.Update));
		}

		/// <summary>
		/// Adopts an existing pending group id task, for example one held by another helper. This
		/// satisfies the non-null preconditions of the add, remove and unlock methods without
		/// creating a new group.
		/// </summary>
		public void TransferLockGroupIdTask(Task<int?> taskToTransfer)
		{
			_getAcquiredLockGroupIdTask = taskToTransfer;
		}

		private async Task<TryCreateLockGroupResult> TryCreateLockGroupInternal(EntityLockActionType actionType, List<NorrorelTypedId> entityIds, bool withReadPermission = false)
		{
			// Filtering happens before the request, so the server may receive an empty list.
			var entitiesToLock = FilterEntitiesToLock(entityIds, withReadPermission);

			var response = (await ApiClient.ExecuteFunction(ApiFunction.TryCreateLockGroup, new User(), new TryCreateLockGroupArgs(actionType.Name, entitiesToLock), null)).Result.Json;
			var tryCreateLockGroupResult = response.FromJson<TryCreateLockGroupResult>();

			if (tryCreateLockGroupResult.EntitiesLocked)
			{
				entitiesToLock.ForEach(x => _lockedEntityIds.Add(x));
			}

			return tryCreateLockGroupResult;
		}

		private List<NorrorelTypedId> FilterEntitiesToLock(List<NorrorelTypedId> entityIds, bool withReadPermission = false)
		{
			var filteredResult = entityIds.Where(DomainTypeNeedsToBeLocked);
			// ToList takes a snapshot of the filter against the current locked set before the
			// rights check runs.
			filteredResult = filteredResult
					.Where(x => !_lockedEntityIds.Contains(x))
					.ToList();

			if (!withReadPermission)
			{
				filteredResult = FilterOnAtLeastUpdateRights(filteredResult);
			}

			return filteredResult.ToList();
		}

		private IEnumerable<NorrorelTypedId> FilterOnAtLeastUpdateRights(IEnumerable<NorrorelTypedId> filteredResult)
		{
			// Groups the ids by list-object type, so the cache is queried once per type. For
			// example, two Recipe ids and one Ration id lead to two Get calls. Ids the cache does
			// not return, or that lack Update permission, are dropped.
			return filteredResult
				.GroupBy(x => x.DomainType.ListObjectType, x => x.Id)
				.SelectMany(listObjectTypeAndIds =>
				{
					Type listObjectType = listObjectTypeAndIds.Key;
					IEnumerable<int> ids = listObjectTypeAndIds;

					return ListObjectCache.Get(listObjectType, ids)
						.Where(x => Permissions.HasDataPermission(x, EntityPermission.Update))
						.Select(x => x.GetTypedId());
				});
		}

		private static bool DomainTypeNeedsToBeLocked(NorrorelTypedId typedId)
		{
			// Only these six domain types take part in locking. They are matched by type name.
			return typedId.DomainTypeName == BestmixDomainType.Recipe.Name ||
				typedId.DomainTypeName == BestmixDomainType.RecipeDimension.Name ||
				typedId.DomainTypeName == BestmixDomainType.Ration.Name ||
				typedId.DomainTypeName == BestmixDomainType.RecipeProject.Name ||
				typedId.DomainTypeName == BestmixDomainType.RationProject.Name ||
				typedId.DomainTypeName == BestmixDomainType.RecipeMultiblend.Name;
		}

		public void HydrateRecipeDimensionsToLock(Formula formula, List<NorrorelTypedId> entityTypedIdsToCheck)
		{
			// Nothing is added when the formula has no dimension. Each id is resolved to the
			// formula or a sub-formula, and only recipes whose dimension has an Id greater than
			// zero contribute their dimension id.
			if (formula.FormulaDimension != null)
			{
				var recipeDimensionIdsToLock = entityTypedIdsToCheck
					.Select(formula.GetSelfOrSubFormula)
					.Where(f => f.GetTypedId().IsRecipe() && (f.FormulaDimension?.Id ?? 0) > 0)
					.Select(f => f.FormulaDimension.GetTypedId())
					.ToList();
				// Appends to the caller's list in place; duplicates are not removed.
				entityTypedIdsToCheck.AddRange(recipeDimensionIdsToLock);
			}
		}


		/// <summary>
		/// Uses the same selection as HydrateRecipeDimensionsToLock but returns a new list and
		/// leaves the input unchanged. The result is empty when the formula has no dimension.
		/// </summary>
		public List<NorrorelTypedId> GetRecipeDimensionsToLock(Formula formula, List<NorrorelTypedId> entityTypedIdsToCheck)
		{
			var recipeDimensionIdsToLock = new List<NorrorelTypedId>();
			if (formula.FormulaDimension != null)
			{
				var recipeDimIds = entityTypedIdsToCheck
					.Select(formula.GetSelfOrSubFormula)
					.Where(f => f.GetTypedId().IsRecipe() && (f.FormulaDimension?.Id ?? 0) > 0)
					.Select(f => f.FormulaDimension.GetTypedId())
					.ToList();
				recipeDimensionIdsToLock.AddRange(recipeDimIds);
			}

			return recipeDimensionIdsToLock;
		}

		public async Task HydrateRecipeDimensionsToLockForBatch(List<NorrorelTypedId> entityTypedIdsToCheck)
		{
			// Dimension ids come from the working data set of the client context. Without a
			// dimension id, nothing is added.
			var dataSet = new WorkingDataSet(ClientContext);
			if (!dataSet.DimensionId.HasValue) return;

			var recipeIds = entityTypedIdsToCheck
				.Where(typedId => typedId.IsRecipe())
				.Select(typedId => typedId.Id)
				.ToList();

			if (recipeIds.Any())
			{
				// One server call resolves the recipe-dimension ids for all recipe ids in the
				// selected dimension.
				var functionResponse = await ApiClient.ExecuteFunction(ApiFunction.RecipeGetRecipeDimensionIdsByRecipeIdsForSingleDimension, new Recipe(), new RecipeGetRecipeDimensionIdsByRecipeIdsForSingleDimensionArg(dataSet.DimensionId.Value, recipeIds), null);
				// When the call fails, the list is left unchanged and no error is raised.
				if (functionResponse.Success)
				{
					var recipeDimensionIds = functionResponse.Result.Json.FromJson<List<int>>();
					// Each returned integer is wrapped as a RecipeDimension typed id before it is
					// appended to the caller's list.
					var typedIds = recipeDimensionIds.Select(id => NorrorelTypedId.Create(BestmixDomainType.RecipeDimension.Name, id));
					entityTypedIdsToCheck.AddRange(typedIds);
				}
			}
		}
	}
}
