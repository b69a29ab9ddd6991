/*
 * Base for edit view models that pair a general header tab with a selections tab, where a
 * single-select grid of readable animal types drives a second grid of values for the selected
 * type. OnInitialized builds both grids and the plus button, and OnAfterEntityOpened selects the
 * first animal type so AnimalTypeChanged asks the subclass to refresh the values grid. Adding,
 * removing and copying go through shared functions run against Entity, and the grid is refreshed
 * when add or remove succeeds. Moving rows by button or drag and drop reorders
 * PerSelectedAnimalTypeValues locally and rebuilds the grid's sequencer.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.Frontend.WpfControls;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings.Controls;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using System.Collections;
using System.Linq.Expressions;
using System.Windows.Input;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Frontend.ViewModels.Management.Labels;

/// <summary>
/// TPlusButtonEntity is the list type offered in the plus button flyout, whose Ids are sent to the
/// add function; TPerSelectedAnimalTypeValue is the row type of the values grid, whose DomainKey is
/// sent to the remove function.
/// </summary>
public abstract class EntitySetEditViewModelWrapper<TDomainObject, TPlusButtonEntity, TPerSelectedAnimalTypeValue> : EditViewModelBase<TDomainObject>, IHasTabIndexValidation
	where TDomainObject : class, IDomainObject
	where TPlusButtonEntity : class, IListObject
	where TPerSelectedAnimalTypeValue : BasePerSelectedAnimalTypeValue
{
	protected abstract NorrorelUserSettingKey SelectionsLayoutControlSettingKey { get; }

	protected abstract NorrorelUserSettingKey SelectionsAnimalTypesGridControlSettingKey { get; }

	protected abstract NorrorelUserSettingKey SelectionsPerSelectedAnimalTypesGridControlSettingKey { get; }

	/// <summary>
	/// These three functions are run against Entity: add receives the selected animal type Id plus
	/// the chosen entity Ids, remove receives the DomainKeys of the selected rows, and copy
	/// receives the selected animal type Id plus the Ids of the target animal types.
	/// </summary>
	protected abstract NorrorelSharedFunction AddPerSelectedAnimalTypeValuesFunction { get; }

	protected abstract NorrorelSharedFunction RemovePerSelectedAnimalTypeValuesFunction { get; }

	protected abstract NorrorelSharedFunction CopyEntitiesToSelectedAnimalTypesFunction { get; }

	/// <summary>
	/// Supplies the translate tokens for the plus, remove, copy and move buttons and for the remove
	/// confirmation and copy dialog texts.
	/// </summary>
	private readonly EntitySetWrapperData _data;

	public NorrorelTranslateToken AnimalTypesToken => BestmixDomainType.AnimalType.TranslateTokenPlural;

	/// <summary>
	/// Set from the selected animal type's DisplayToken in AnimalTypeChanged, and passed as the
	/// parameter of the copy dialog title.
	/// </summary>
	public NorrorelTranslateToken PerSelectedAnimalTypesToken
	{
		get;
		private set
		{
			if (Equals(field, value))
			{
				return;
			}

			field = value;
			OnPropertyChanged(nameof(PerSelectedAnimalTypesToken));
		}
	}

	public IControlUserSetting SelectionsLayoutControlUserSettings
	{
		get;
		private set
		{
			if (Equals(field, value))
			{
				return;
			}

			field = value;
			OnPropertyChanged(nameof(SelectionsLayoutControlUserSettings));
		}
	}

	public NorrorelGridContext<ListAnimalType> AnimalTypesGridContext
	{
		get;
		private set
		{
			if (Equals(field, value))
			{
				return;
			}

			field = value;
			OnPropertyChanged(nameof(AnimalTypesGridContext));
		}
	}

	/// <summary>
	/// CanMoveUp and CanMoveDown read this context's SelectedItems, so replacing it re-raises them.
	/// </summary>
	public NorrorelGridContext<TPerSelectedAnimalTypeValue> PerSelectedAnimalTypesGridContext
	{
		get;
		private set
		{
			if (Equals(field, value))
			{
				return;
			}

			field = value;
			OnPropertyChanged(nameof(CanMoveUp));
			OnPropertyChanged(nameof(CanMoveDown));
			OnPropertyChanged(nameof(PerSelectedAnimalTypesGridContext));
		}
	}

	public NorrorelMenuItemCollection PerSelectedAnimalTypesButtons
	{
		get;
		private set
		{
			if (Equals(field, value))
			{
				return;
			}

			field = value;
			OnPropertyChanged(nameof(PerSelectedAnimalTypesButtons));
		}
	}

	public NorrorelObservableCollection<TPerSelectedAnimalTypeValue> PerSelectedAnimalTypeValues
	{
		get;
		protected set
		{
			if (Equals(field, value))
			{
				return;
			}

			field = value;
			OnPropertyChanged(nameof(CanMoveUp));
			OnPropertyChanged(nameof(CanMoveDown));
			OnPropertyChanged(nameof(PerSelectedAnimalTypeValues));
		}
	}

	/// <summary>
	/// Starts as the same collection as PerSelectedAnimalTypeValues; it is read only for its Count
	/// in CanMoveUp and CanMoveDown.
	/// </summary>
	public IList? FilteredPerSelectedAnimalTypeValues
	{
		get;
		set
		{
			if (Equals(field, value))
			{
				return;
			}

			field = value;
			OnPropertyChanged(nameof(CanMoveUp));
			OnPropertyChanged(nameof(CanMoveDown));
			OnPropertyChanged(nameof(FilteredPerSelectedAnimalTypeValues));
		}
	}

	/// <summary>
	/// Moving is enabled only on the selections tab, when no rows are filtered out and the selected
	/// rows are adjacent. With 5 values and a filter showing 3, the counts 3 and 5 differ and
	/// moving is disabled; if both collections are null, null equals null and this check passes.
	/// </summary>
	public bool CanMoveUp => SelectedTabIndex == TabIndexSelections && FilteredPerSelectedAnimalTypeValues?.Count == PerSelectedAnimalTypeValues?.Count && MoveItemsHelper.IsAdjacent(PerSelectedAnimalTypesGridContext.SelectedItems);

	public bool CanMoveDown => SelectedTabIndex == TabIndexSelections && FilteredPerSelectedAnimalTypeValues?.Count == PerSelectedAnimalTypeValues?.Count && MoveItemsHelper.IsAdjacent(PerSelectedAnimalTypesGridContext.SelectedItems);

	public int SelectedTabIndex
	{
		get;
		set
		{
			if (field == value)
			{
				return;
			}

			field = value;
			OnPropertyChanged(nameof(CanMoveUp));
			OnPropertyChanged(nameof(CanMoveDown));
			OnPropertyChanged(nameof(SelectedTabIndex));
		}
	}

	/// <summary>
	/// Sized for ten tabs, though only indices 0 and 1 are defined below.
	/// </summary>
	public bool[] TabErrors { get; } = new bool[10];

	public const int TabIndexGeneral = 0;

	public const int TabIndexSelections = 1;

	protected EntitySetEditViewModelWrapper(EntitySetWrapperData data)
	{
		_data = data;
	}

	/// <summary>
	/// The base initialization runs first; FilteredPerSelectedAnimalTypeValues is then pointed at
	/// the full collection so the count check in CanMoveUp and CanMoveDown holds until a filter
	/// replaces it.
	/// </summary>
	public override async Task OnInitialized()
	{
		await base.OnInitialized().ConfigureAwait(true);
		SelectionsLayoutControlUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(SelectionsLayoutControlSettingKey);
		AnimalTypesGridContext = await BuildAnimalTypesGridContext().ConfigureAwait(true);
		PerSelectedAnimalTypesGridContext = await BuildPerSelectedAnimalTypesGridContext().ConfigureAwait(true);
		PerSelectedAnimalTypesButtons = new NorrorelMenuItemCollection { CreatePlusButton() };
		FilteredPerSelectedAnimalTypeValues = PerSelectedAnimalTypeValues;
	}

	public override async Task OnAfterEntityOpened()
	{
		await base.OnAfterEntityOpened().ConfigureAwait(true);
		// With no readable animal types, nothing is selected and the values grid is not refreshed
		// here.
		if (AnimalTypesGridContext.Items.Any())
		{
			ListAnimalType listAnimalType = AnimalTypesGridContext.Items.First();
			AnimalTypesGridContext.SelectedItem = listAnimalType;
			// Called directly after setting SelectedItem so the values grid is refreshed for the
			// entity that has just been opened.
			await AnimalTypeChanged(listAnimalType).ConfigureAwait(true);
		}

		// New entities open on the general tab, existing ones on the selections tab.
		SelectedTabIndex = Entity.IsNew ? TabIndexGeneral : TabIndexSelections;
	}

	public override Task CustomizeGroupedButtonBar(NorrorelMenuItemGroupCollection buttonGroupsCollection)
	{
		// GetCopyButton and GetMoveItemsButtons build new button instances on each call, so these
		// are separate from the ones in the grid context menus.
		buttonGroupsCollection.AddToSpecificGroup(25, GetCopyButton());
		buttonGroupsCollection.AddToSpecificGroup(30, GetMoveItemsButtons().ToArray());
		return base.CustomizeGroupedButtonBar(buttonGroupsCollection);
	}

	/// <summary>
	/// Builds the left grid with code and description columns, an extended description column
	/// hidden by default, and the copy button in its context menu; it is single-select so one
	/// animal type at a time drives the values grid.
	/// </summary>
	private async Task<NorrorelGridContext<ListAnimalType>> BuildAnimalTypesGridContext()
	{
		NorrorelGridContext<ListAnimalType> ctx = new NorrorelGridContext<ListAnimalType>();
		ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
		ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.DescriptionText);
		ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescriptionText).WithIsVisible(false);
		ctx.ContextMenuItems = new NorrorelMenuItemCollection(GetCopyButton());
		ctx.SelectedItemChanged += AnimalTypeChanged;
		IList<ListAnimalType> list = await ApiClient.GetListObjects<ListAnimalType>().ConfigureAwait(true);
		// Animal types without read permission are left out; Where keeps this as a deferred query
		// over the fetched list.
		ctx.Items = list.Where((ListAnimalType x) => x.HasReadPermission);
		ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(SelectionsAnimalTypesGridControlSettingKey);
		ctx.IsMultiSelect = false;
		ctx.HideEntitiesBlockedBySecurity = false;
		return ctx;
	}

	/// <summary>
	/// Sorting is turned off so the displayed order is the collection order that moving and drag
	/// and drop change. DynamicItems reads PerSelectedAnimalTypeValues on each call, so the grid
	/// follows the property even when a subclass assigns a new collection.
	/// </summary>
	private async Task<NorrorelGridContext<TPerSelectedAnimalTypeValue>> BuildPerSelectedAnimalTypesGridContext()
	{
		NorrorelGridContext<TPerSelectedAnimalTypeValue> ctx = new NorrorelGridContext<TPerSelectedAnimalTypeValue>();
		await SetPerSelectedAnimalTypesContextFields(ctx).ConfigureAwait(true);
		SetDragDropFunctionality(ctx);
		ctx.AllowSorting = false;
		ctx.ContextMenuItems = AddPerSelectedAnimalTypesCtxButtons();
		ctx.DynamicItems = () => PerSelectedAnimalTypeValues;
		ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(SelectionsPerSelectedAnimalTypesGridControlSettingKey);
		return ctx;
	}

	/// <summary>
	/// Ignores a null selection and any change before an entity is loaded.
	/// </summary>
	private Task AnimalTypeChanged(ListAnimalType selectedAnimalType)
	{
		if (Entity != null && selectedAnimalType != null)
		{
			PerSelectedAnimalTypesToken = selectedAnimalType.DisplayToken;
			RefreshPerSelectedAnimalTypesGridCtx();
		}

		return Task.CompletedTask;
	}

	protected abstract Task SetPerSelectedAnimalTypesContextFields(NorrorelGridContext<TPerSelectedAnimalTypeValue> ctx);

	protected abstract void RefreshPerSelectedAnimalTypesGridCtx();

	private NorrorelMenuFlyoutButton CreatePlusButton()
	{
		ISelectModelsFromSearchableFlyoutViewModel flyOutContent = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<TPlusButtonEntity>();
		// Each pick in the flyout is passed to PlusButtonEntitiesSelected.
		flyOutContent.EntitiesSelected += async delegate (object _, EntitiesSelectedEventArgs args)
		{
			await PlusButtonEntitiesSelected(args).ConfigureAwait(true);
		};
		return NorrorelPlusButtonBuilder.Create(_data.AddEntityToken, flyOutContent);
	}

	/// <summary>
	/// Does nothing without a selected animal type; the grid is refreshed only when the shared
	/// function reports Success.
	/// </summary>
	private async Task PlusButtonEntitiesSelected(EntitiesSelectedEventArgs arg)
	{
		if (AnimalTypesGridContext.SelectedItem == null)
		{
			return;
		}

		if ((await ExecuteSharedFunction(AddPerSelectedAnimalTypeValuesFunction, Entity, new FunctionArgument().WithInt(AnimalTypesGridContext.SelectedItem.Id).WithIntList(arg.Entities.Select((IListObject x) => x.Id))).ConfigureAwait(true)).Success)
		{
			RefreshPerSelectedAnimalTypesGridCtx();
		}
	}

	/// <summary>
	/// Virtual so subclasses can add entries to the values grid context menu; the base gives remove
	/// followed by move up and move down.
	/// </summary>
	protected virtual NorrorelMenuItemCollection AddPerSelectedAnimalTypesCtxButtons()
	{
		NorrorelMenuItemCollection norrorelMenuItemCollection = new NorrorelMenuItemCollection();
		norrorelMenuItemCollection.Add(GetRemoveButton());
		norrorelMenuItemCollection.AddRange(GetMoveItemsButtons());
		return norrorelMenuItemCollection;
	}

	private NorrorelMenuItem GetRemoveButton()
	{
		// Bound to the Delete key, enabled only on the selections tab, and shown only with update
		// access.
		return new NorrorelMenuButton(command: CommandBuilder.CreateAsync(RemoveEntities, () => SelectedTabIndex == TabIndexSelections, Key.Delete), token: _data.RemoveEntitiesToken, image: NorrorelImage.Delete, hasAccess: () => HasAccessUpdate);
	}

	private NorrorelMenuItem GetCopyButton()
	{
		// Enabled only on the selections tab with an animal type selected, since
		// CopyEntitiesFromAnimalType reads that selection's Id.
		return new NorrorelMenuButton(command: CommandBuilder.CreateAsync(CopyEntitiesFromAnimalType, () => SelectedTabIndex == TabIndexSelections && AnimalTypesGridContext.SelectedItem != null), token: _data.CopyEntitiesToken, image: NorrorelImage.Copy, hasAccess: () => HasAccessUpdate, priority: 65);
	}

	private List<NorrorelMenuItem> GetMoveItemsButtons()
	{
		// Both buttons are always accessible and reorder the local collection through
		// MoveItemsHelper without calling a shared function.
		return new List<NorrorelMenuItem>
		{
			new NorrorelMenuButton(command: CommandBuilder.Create(delegate
			{
				MoveItemsHelper.MoveItemsUp(PerSelectedAnimalTypesGridContext, PerSelectedAnimalTypeValues);
			}, () => CanMoveUp), token: _data.MoveEntitiesUpToken, image: NorrorelImage.MoveUp, hasAccess: () => true, priority: 90),
			new NorrorelMenuButton(command: CommandBuilder.Create(delegate
			{
				MoveItemsHelper.MoveItemsDown(PerSelectedAnimalTypesGridContext, PerSelectedAnimalTypeValues);
			}, () => CanMoveDown), token: _data.MoveEntitiesDownToken, image: NorrorelImage.MoveDown, hasAccess: () => true, priority: 100)
		};
	}

	private async Task RemoveEntities()
	{
		// No is the default button; any result other than true, including null, cancels the
		// removal.
		if (DialogProvider.ShowMessageBox(this, _data.RemoveSelectedEntitiesToken, _data.RemoveSelectedEntitiesTitleToken, MsgBoxButton.YesNo, MsgBoxImage.Question, showAsPopup: false, disableOwner: false, MsgBoxResult.No) != true)
		{
			return;
		}

		if ((await ExecuteSharedFunction(RemovePerSelectedAnimalTypeValuesFunction, Entity, new FunctionArgument().WithStringList(PerSelectedAnimalTypesGridContext.SelectedItems.Select((TPerSelectedAnimalTypeValue x) => x.DomainKey))).ConfigureAwait(true)).Success)
		{
			RefreshPerSelectedAnimalTypesGridCtx();
		}
	}

	private async Task CopyEntitiesFromAnimalType()
	{
		// The dialog lists every animal type except the selected one, which is the source of the
		// copy.
		SelectFromListDialogViewModel<ListAnimalType> animalTypesDialog = new SelectFromListDialogViewModel<ListAnimalType>(true, new NorrorelFilter<ListAnimalType>(x => x.Id, NorrorelFilterOperator.NotEqual, AnimalTypesGridContext.SelectedItem.Id));
		animalTypesDialog.DialogTitle = _data.CopyEntitiesFromAnimalTypeToken.WithParams(PerSelectedAnimalTypesToken);
		if (await DialogProvider.ShowDialog(animalTypesDialog, this).ConfigureAwait(true))
		{
			await ExecuteSharedFunction(CopyEntitiesToSelectedAnimalTypesFunction, Entity, new FunctionArgument().WithInt(AnimalTypesGridContext.SelectedItem.Id).WithIntList(animalTypesDialog.SelectedItems.Select((ListAnimalType x) => x.Id)))!.ConfigureAwait(true);
		}
	}

	/// <summary>
	/// Rows can be moved or inserted by drag and drop, and the grid control relocates them itself;
	/// the two handlers only manage the sequencer around the move.
	/// </summary>
	private void SetDragDropFunctionality(NorrorelGridContext<TPerSelectedAnimalTypeValue> ctx)
	{
		ctx.DragDropMode = NorrorelGridDragDropMode.Insert | NorrorelGridDragDropMode.Move;
		ctx.ItemsStartDrag = PerSelectedAnimalTypeValuesStartDrag;
		ctx.ItemsAfterDropped = PerSelectedAnimalTypeValuesAfterDropped;
		ctx.DragDropRelocationHandledByGridControl = true;
	}

	private Task PerSelectedAnimalTypeValuesStartDrag()
	{
		// The sequencer is cleared while a drag is in progress; OrderCtxItemsAndSetSequencer
		// builds a fresh one after the drop.
		PerSelectedAnimalTypesGridContext.Sequencer = null;
		return Task.CompletedTask;
	}

	private Task PerSelectedAnimalTypeValuesAfterDropped(IList<object> items, TPerSelectedAnimalTypeValue row, DragDropTargetMode mode, INorrorelGridContext ctx)
	{
		OrderCtxItemsAndSetSequencer();
		return Task.CompletedTask;
	}

	/// <summary>
	/// Protected so subclasses can call it after changing the order themselves. The collection is
	/// resequenced from its current order first, so the new sequencer is built from the updated
	/// sequence.
	/// </summary>
	protected void OrderCtxItemsAndSetSequencer()
	{
		PerSelectedAnimalTypeValues.ResequenceAllByOrder();
		PerSelectedAnimalTypesGridContext.Sequencer = PerSelectedAnimalTypeValues.CreateSequencer();
	}

	public List<string> GetFieldsOnTab(int tabIndex)
	{
		// Maps a tab to the field names checked by tab validation: the general tab uses the header
		// form's bound fields, the selections tab uses the name of the values property (a literal
		// string that has to follow any rename), and any other index gets an empty list.
		List<string> boundFields = tabIndex switch
		{
			TabIndexGeneral => TabValidator.GetBoundFields(HeaderFormContext),
			TabIndexSelections => new List<string> { "PerSelectedAnimalTypeValues" },
			_ => new List<string>(),
		};
		return boundFields;
	}

	protected NorrorelUserSettingKey GetOrCreateSettingsKey(NorrorelUserSettingKey userSettingKey)
	{
		// Places the key in a category named after TDomainObject's type name and keeps the given
		// key's name, using an empty string when that name is null; for a TDomainObject of type
		// Foo the category is Foo.
		return NorrorelUserSettingKey.GetOrCreateKey(NorrorelUserSettingCategory.GetByName(typeof(TDomainObject).Name), userSettingKey.Name ?? "");
	}
}
