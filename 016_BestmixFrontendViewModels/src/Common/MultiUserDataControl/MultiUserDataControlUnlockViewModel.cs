/*
 * Lists the entity locks held on the server in a hierarchical grid and lets the user release whole
 * lock groups. On initialization it fetches the lock groups and flattens each group into one group
 * row followed by its visible lock rows. That flat list backs the grid, the selection handlers and
 * the confirm step. Checking a group row checks its children, and the header checkbox sets every
 * row. Confirming asks a yes/no question, then sends the distinct group ids of the checked rows to
 * the server for removal.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.FunctionArguments.EntityLocks;
using Bestmix.Domain.TranslateTokens;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Common.MultiUserDataControl
{
	public class MultiUserDataControlUnlockViewModel : DialogViewModelBase, ICanCancel, ICanConfirm
	{
		/// <summary>
		/// Flat list of group and child rows built in OnInitialized; it is null until then, which
		/// keeps CanConfirm false.
		/// </summary>
		private List<EntityLockSelectionRow> _entityLockSelection;
		private NorrorelGridContext<EntityLockSelectionRow> _entityLocksGridContext;

		public MultiUserDataControlUnlockViewModel()
		{
			ConfirmOverrideToken = BestmixToken.Button_Unlock;
			UseModernStyle = false;
		}

		public NorrorelGridContext<EntityLockSelectionRow> EntityLocksGridContext
		{
			get
			{
				return _entityLocksGridContext;
			}
			set
			{
				if (Equals(_entityLocksGridContext, value))
				{
					return;
				}

				_entityLocksGridContext = value;
				OnPropertyChanged(nameof(EntityLocksGridContext));
			}
		}

		public override NorrorelTranslateToken DisplayToken => BestmixToken.UILabel_MultiUserDatControl;

		public override NorrorelImage Image => BestmixImage.MultiUserDataControl;

		public string InfoLabel => BestmixToken.UILabel_MultiUserDataControl_FollowingDataIsLockedPleaseSelectAnOption;

		public override async Task OnInitialized()
		{
			// Restores the saved window setting, or creates one with a default size of 1400 by
			// 600.
			WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.MultiUserDataControl_UnlockDialog, 1400, 600);
			// The grid is created before the fetch, so its columns already exist when Items is
			// assigned below.
			EntityLocksGridContext = CreateEntityLocksGridContext();

			var executeFunctionResult = await ExecuteFunction(ApiFunction.GetEntityLockGroups, new User(), new FunctionArgument());

			var content = executeFunctionResult.Result.Json;
			var groupedEntityLocks = content.FromJson<List<EntityLockGroup>>();

			// One counter is shared by every group through ref, so ids stay unique across the
			// whole list: the first group gets 1, its two locks get 2 and 3, and the next group
			// gets 4.
			int hierarchicalId = 0;
			_entityLockSelection = groupedEntityLocks.SelectMany(group => MapToEntityLockSelectionRow(group, ref hierarchicalId)).ToList();

			EntityLocksGridContext.Items = _entityLockSelection;
		}

		/// <summary>
		/// Builds a group row carrying GroupId, action, user and local locking time, then one child
		/// row per lock that passes the filter, each with ParentId set to the group row's id. The
		/// group row still consumes an id when no lock passes; in that case an empty list is
		/// returned and the group is not shown at all.
		/// </summary>
		private static List<EntityLockSelectionRow> MapToEntityLockSelectionRow(EntityLockGroup group, ref int hierarchicalId)
		{
			var locks = new List<EntityLockSelectionRow>();

			var groupEntityLockSelectionRow = new EntityLockSelectionRow
			{
				GroupId = group.Id,
				ByAction = EntityLockActionType.GetByName(group.ActionType)?.TranslateToken ?? NorrorelTranslateToken.Empty,
				ByUser = group.User.Name,
				LockingDateLocal = group.LockingDate.ToLocalTime(),
				HierarchicalId = ++hierarchicalId
			};

			var doGroupRowAdded = false;

			foreach (var entityLock in group.Locks)
			{
				var entity = entityLock.Entity;

				// Recipe dimension locks are kept whenever an entity is present; all other locks
				// are kept only when the user may read the entity.
				if (entityLock.DomainTypeName == BestmixDomainType.RecipeDimension.Name)
				{
					if (entity is null)
					{
						continue;
					}
				}
				else
				{
					if (!entity.HasReadPermission)
					{
						continue;
					}
				}

				// Site, customer and version are filled only when the entity implements the
				// matching interface; otherwise they stay null.
				var subEntityLockSelectionRow = new EntityLockSelectionRow
				{
					Code = entity.Code,
					Description = entity.DescriptionText,
					ExtendedDescription = entity.ExtendedDescriptionText,
					SiteDescription = (entity as IHasSite)?.Site?.DescriptionOrNoDescription,
					CustomerDescription = (entity as IHasCustomer)?.Customer?.DescriptionOrNoDescription,
					Version = (entity as IHasVersion)?.Version,
					DomainTypeName = entity.GetMappedDomainType().Name,
					ParentId = groupEntityLockSelectionRow.HierarchicalId,
					HierarchicalId = ++hierarchicalId
				};

				// For recipe dimensions, the lock's own domain type name replaces the mapped name,
				// and the dimension code is shown.
				if (entityLock.DomainTypeName == BestmixDomainType.RecipeDimension.Name)
				{
					subEntityLockSelectionRow.DomainTypeName = entityLock.DomainTypeName;
					subEntityLockSelectionRow.DimensionCode = entityLock.DimensionCode;
				}

				// The group row is added just before its first child, so it always precedes its
				// children in the list.
				if (!doGroupRowAdded)
				{
					locks.Add(groupEntityLockSelectionRow);
					doGroupRowAdded = true;
				}

				locks.Add(subEntityLockSelectionRow);
			}

			return locks;
		}

		private NorrorelGridContext<EntityLockSelectionRow> CreateEntityLocksGridContext()
		{
			var grid = new NorrorelGridContext<EntityLockSelectionRow>();

			// The checkbox is read-only on rows with HasParentId, so selection is driven from
			// group rows; the header checkbox selects or clears all rows.
			grid
				.AddFieldCheckBox(
					headerToken: NorrorelTranslateToken.Select,
					fieldBindingPath: x => x.IsSelected,
					isEditable: false,
					onGridCellUserEdited: x => SelectAllSubEntities(x),
					showHeaderCheckbox: false,
					checkboxChanged: null
				)
				.WithShowHeaderCheckBox(true)
				.WithWidthInPixels(60)
				.WithHeaderCheckboxChanged(SetIsSelectedForAll)
				.WithDynamicIsReadonly<EntityLockSelectionRow>(readonlyExpression: x => x.HasParentId)
				.WithIsDynamic(true);

			grid.AddFieldLabel(BestmixToken.Field_ByAction, x => x.ByAction.TokenTranslatedValue)
				.WithWidthInPixels(150);

			grid.AddFieldLabel(BestmixToken.Field_ByUser, x => x.ByUser)
				.WithWidthInPixels(150);

			grid.AddFieldDate(BestmixToken.Field_LockingDate, x => x.LockingDateLocal)
				.WithWidthInPixels(150);

			grid.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
			grid.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
			grid.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription)
				.WithIsVisible(false);

			grid.AddFieldLabel(BestmixToken.Field_Site, x => x.SiteDescription);
			grid.AddFieldLabel(BestmixToken.Field_Customer, x => x.CustomerDescription);
			grid.AddFieldLabel(NorrorelTranslateToken.Field_Version, x => x.Version)
				.WithAlignment(NorrorelGridFieldAlignment.Right);

			grid.AddFieldLabel(BestmixToken.Field_Dimension, x => x.DimensionCode);
			grid.AddFieldLabel(BestmixToken.Field_Item, x => x.DomainTypeName);

			grid.IsHierarchical = true;

			return grid;
		}

		/// <summary>
		/// Copies the edited cell's new value to every row whose ParentId equals the edited row's
		/// HierarchicalId, which are the locks of that group.
		/// </summary>
		public Task SelectAllSubEntities(RowCellValue rowCell)
		{
			var row = (EntityLockSelectionRow)rowCell.CurrentRow;
			var parentEntityId = row.HierarchicalId;
			var selected = (bool)rowCell.CellValue;

			_entityLockSelection
				.Where(x => x.ParentId == parentEntityId)
				.ForEach(x => x.IsSelected = selected);

			return Task.CompletedTask;
		}

		private void SetIsSelectedForAll(bool isSelected)
		{
			_entityLockSelection.ForEach(x => x.IsSelected = isSelected);
		}

		/// <summary>
		/// Confirm is enabled as soon as any row is checked.
		/// </summary>
		public override bool CanConfirm => _entityLockSelection?.Any(x => x.IsSelected) ?? false;

		public override async Task<bool> Confirm()
		{
			var result = DialogProvider.ShowMessageBox(this,
				BestmixToken.MsgBox_MultiUserDataControl_UnlockItemsMessage,
				BestmixToken.MsgBox_MultiUserDataControl_UnlockItemsTitle,
				MsgBoxButton.YesNo, MsgBoxImage.QuestionMark);

			// A No answer or a dismissed box yields false and returns before anything is sent to
			// the server.
			if (!result.GetValueOrDefault())
			{
				return false;
			}

			// Child rows carry no GroupId, so only checked group rows decide what is removed;
			// Distinct keeps each group id once.
			var selectedEntityLockGroupIds = _entityLockSelection
				.Where(x => x.IsSelected && x.GroupId is not null)
				.Select(x => x.GroupId.Value)
				.Distinct()
				.ToList();

			var executeFunctionResult = await ExecuteFunction(ApiFunction.RemoveLockGroups, new User(), new RemoveLockGroupsArgs(selectedEntityLockGroupIds));

			// The dialog's confirm result is the success of the removal call.
			return executeFunctionResult.Success;
		}
	}
}
