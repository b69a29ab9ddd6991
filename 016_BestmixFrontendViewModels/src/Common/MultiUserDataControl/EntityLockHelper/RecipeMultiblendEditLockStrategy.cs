/*
 * Edit-lock strategy for blend recipes that forwards lock requests to the EntityLockHelper passed
 * in. It turns a single id, id-name pairs or a formula into the list of typed ids the helper
 * takes. For a formula, that list is the formula's own id followed by its non-fixed sub-recipe
 * ids. Opening the formula edit view also stores the acquired lock group id on the formula.
 * Unlocking on close, removing locks and dimension editing finish at once without calling the
 * helper.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Helpers;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.ListObjects;

namespace Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper
{
	/// <summary>
	/// Lock strategy for blend recipes.
	/// </summary>
	public class RecipeMultiblendEditLockStrategy : IFormulaEditLockStrategy
	{
		private readonly EntityLockHelper _entityLockHelper;



		public RecipeMultiblendEditLockStrategy(EntityLockHelper entityLockHelper)
		{
			this._entityLockHelper = entityLockHelper;
		}

		public Task<LockResult> AddLocksToGroupOrShowMdc(EntityLockActionType action, NorrorelTypedId entityToLock, INorrorelViewModel dialogOwner)
		{
			return this._entityLockHelper.AddLocksToGroupOrShowMdc(action, new List<NorrorelTypedId>() { entityToLock }, dialogOwner, true);
		}

		public Task<LockResult> AddLocksToGroupOrShowMdc(EntityLockActionType action, IReadOnlyCollection<(NorrorelTypedId id, string displayName)> entitiesToLock, INorrorelViewModel dialogOwner)
		{
			var idsToLock = entitiesToLock.Select(x => x.id).ToList();
			var entityIds = entitiesToLock.ToList();
			return this._entityLockHelper.AddLocksToGroupOrShowMdc(action, idsToLock, entityIds, dialogOwner, true);
		}

		public Task UnlockProject()
		{
			return this._entityLockHelper.UnlockEntityGroup();
		}


		#region Called from LineTabWorkspaceItem


		/// <summary>
		/// Explicit interface implementation, so it can be called only through an
		/// IFormulaEditLockStrategy reference. It always requests EditingProject locks, whatever
		/// the caller is doing.
		/// </summary>
		async Task<LockResultWithViewMode> IFormulaEditLockStrategy.TryGetLocksOnFormulaEditViewOpened(Formula formula, INorrorelViewModel dialogOwner, bool withReadPermission)
		{
			var idsToLock = new[] { formula.GetTypedId() }
				.Concat(formula.GetSubRecipeIdsToLock(includeFixed: false))
				.ToList();

			var lockResult = await this._entityLockHelper.AddLocksToGroupOrShowMdcWithViewMode(EntityLockActionType.EditingProject,
				idsToLock,
				dialogOwner);
			// Only a full lock stores the group id. Any other result leaves
			// formula.EntityLockGroupId as it was.
			if (lockResult == LockResultWithViewMode.EntitiesLocked)
			{
				formula.EntityLockGroupId = await this._entityLockHelper.GetAcquiredLockGroupId();
			}
			return lockResult;
		}

		/// <summary>
		/// Builds the same id list as the view-opened path, but uses the caller's action and does
		/// not set the formula's lock group id.
		/// </summary>
		Task<LockResult> IFormulaEditLockStrategy.AddLocksToGroupOrShowMdc(EntityLockActionType action, Formula formula, INorrorelViewModel dialogOwner)
		{
			var idsToLock = new[] { formula.GetTypedId() }
					.Concat(formula.GetSubRecipeIdsToLock(includeFixed: false))
					.ToList();

			return this._entityLockHelper.AddLocksToGroupOrShowMdc(action, idsToLock, dialogOwner, true);

		}

		/// <summary>
		/// Plain id lists resolve to EntitiesLocked at once, without asking the helper.
		/// </summary>
		public Task<LockResult> AddLocksToGroupOrShowMdc(EntityLockActionType action, List<NorrorelTypedId> entitiesToLock, INorrorelViewModel dialogOwner)
		{
			//Non-recipe locks
			return Task.FromResult(LockResult.EntitiesLocked);
		}

		Task IFormulaEditLockStrategy.UnlockOnFormulaEditViewClosed(Formula formula)
		{
			return Task.CompletedTask;
		}
		public Task RemoveUnneededLocks()
		{
			return Task.CompletedTask;
		}
		public Task RemoveFixedSubRecipeLocks(IEnumerable<int> recipeIds)
		{
			return Task.CompletedTask;
		}

		#endregion



		#region Called from Dimension Component(s)

		/// <summary>
		/// Dimension editing always reports EntitiesLocked without taking any lock.
		/// </summary>
		public Task<LockResultWithViewMode> TryGetLockOnFormulaDimensionEditViewOpened(Formula formula, INorrorelViewModel dialogOwner, bool withReadPermission)
		{
			return Task.FromResult(LockResultWithViewMode.EntitiesLocked);
		}

		#endregion

		public Task RemoveUnneededTemporaryLocks()
		{
			return Task.CompletedTask;
		}
	}
}
