/*
 * Edits how an entity picks its products: a lookup sets the selection type, and a grid lists the
 * product master folders chosen for folder-based selection. Folders are added through a flyout and
 * removed through a context menu. The constructor is private, so instances come only from Build,
 * which takes the entity from the parent and then creates the option form, the buttons and the
 * grid. All three work on that same entity object, so every edit lands on it directly. The parent
 * also provides user settings, dialogs and the update-access flag.
 */
#region using

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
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
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

#endregion

namespace Bestmix.Frontend.ViewModels.Management.Common
{
	/// <summary>
	/// The parent must expose the entity, access flags and services, and the entity must carry
	/// product selections, so one view model serves any such pair.
	/// </summary>
	public sealed class ProductSelectionsViewModel<TParentViewModel, TEntity> : ViewModelBase, IDisposable where TParentViewModel : ViewModelBase,
																												 IHasEntity<TEntity>, IHasAccessProperties
																												 where
																												     TEntity : class, IDomainObject,
																												     IHasProductSelections
	{
		#region properties

		/// <summary>
		/// Read once from the parent at construction; the form, flyout and grid all act on this
		/// same instance.
		/// </summary>
		private readonly IHasProductSelections _entity;
		private readonly TParentViewModel _parentViewModel;
		private readonly NorrorelUserSettingKey _userSettingKey;

		#endregion

		#region observable properties

		#region OptionFormContext

		private NorrorelFormContext<IHasProductSelections> _optionFormContext;

		public NorrorelFormContext<IHasProductSelections> OptionFormContext
		{
			get => _optionFormContext;
			private set
			{
				if (Equals(_optionFormContext, value)) return;
				_optionFormContext = value;
				OnPropertyChanged(nameof(OptionFormContext));
			}
		}

		#endregion

		#region Buttons

		private NorrorelMenuItemCollection _buttons;

		public NorrorelMenuItemCollection Buttons
		{
			get => _buttons;
			private set
			{
				if (Equals(_buttons, value)) return;
				_buttons = value;
				OnPropertyChanged(nameof(Buttons));
			}
		}

		#endregion

		#region ProductMasterFolderSelectionsGridContext

		private NorrorelGridContext<ProductMasterFolderSelectionValue> _productMasterFolderSelectionsGridContext;

		public NorrorelGridContext<ProductMasterFolderSelectionValue> ProductMasterFolderSelectionsGridContext
		{
			get => _productMasterFolderSelectionsGridContext;
			private set
			{
				if (Equals(_productMasterFolderSelectionsGridContext, value)) return;
				_productMasterFolderSelectionsGridContext = value;
				OnPropertyChanged(nameof(ProductMasterFolderSelectionsGridContext));
			}
		}

		#endregion

		#endregion

		#region calculated properties

		/// <summary>
		/// Compares type names as strings, so any other name, or null, gives false.
		/// </summary>
		public bool IsProductSelectionTypePerFolder => _entity.ProductSelectionTypeName == BestmixProductSelectionType.PerFolder.Name;

		#endregion

		#region private functions

		/// <summary>
		/// Only stores references; Build creates the contexts afterwards.
		/// </summary>
		private ProductSelectionsViewModel(TParentViewModel parentViewModel, NorrorelUserSettingKey userSettingKey)
		{
			_entity = parentViewModel.Entity;
			_parentViewModel = parentViewModel;
			_userSettingKey = userSettingKey;
		}

		#region OptionFormContext

		private void CreateOptionFormContext()
		{
			var formContext = new NorrorelFormContext<IHasProductSelections>();

			// Binds the lookup to ProductSelectionTypeName and routes each change through
			// OnProductSelectionTypeChanged.
			formContext.AddFieldEnumLookup(
				BestmixToken.Field_Selection,
				x => x.ProductSelectionTypeName,
				BestmixProductSelectionType.GetAll(),
				OnProductSelectionTypeChanged,
				DisplayWidth.C300);

			// The entity is set after the field is added, so the form shows the entity's current
			// type.
			formContext.Entity = _entity;

			OptionFormContext = formContext;
		}

		private System.Threading.Tasks.Task OnProductSelectionTypeChanged(string productSelectionTypeName)
		{
			// The entity is written here, and the derived property is announced by hand because
			// nothing else raises its change. The task is already complete, so callers that await
			// it continue at once.
			_entity.ProductSelectionTypeName = productSelectionTypeName;
			NotifyOfPropertyChange(nameof(IsProductSelectionTypePerFolder));

			return System.Threading.Tasks.Task.CompletedTask;
		}

		#endregion

		#region Buttons

		private void CreateButtons()
		{
			var buttons = new NorrorelMenuItemCollection();

			buttons.Add(CreateProductMasterFolderPlusButton());

			Buttons = buttons;
		}

		#region ProductMasterFolderPlusButton

		private NorrorelMenuFlyoutButton CreateProductMasterFolderPlusButton()
		{
			// The filter set below limits the flyout to readable product master folders.
			var folderFlyout = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListFolder>(listItemsProvider: null);
			folderFlyout.Filter = CreateProductMasterFolderFilter();
			folderFlyout.EntitiesSelected +=
				(_, args) => AddProductMasterFolderSelections(args.Entities.Select(x => x.Id));

			return NorrorelPlusButtonBuilder.Create(BestmixToken.UiLabel_AddProductMasterFolder, folderFlyout);
		}

		/// <summary>
		/// Adds only folders not already selected. Example: existing {3, 5} and picked {5, 7, 7}
		/// gives {7}, because Except also drops repeats.
		/// </summary>
		private void AddProductMasterFolderSelections(IEnumerable<int> folderIds)
		{
			var existingFolderIds = _entity.ProductMasterFolderSelections.Select(x => x.FolderId);
			// ToArray runs the lazy comparison before AddRange changes the collection that
			// existingFolderIds reads from.
			var newFolderIds = folderIds.Except(existingFolderIds).ToArray();

			_entity.ProductMasterFolderSelections.AddRange(newFolderIds.Select(x => new ProductMasterFolderSelectionValue(x)));
		}

		/// <summary>
		/// A folder must meet both conditions: product master domain type and read permission.
		/// </summary>
		private static NorrorelFilter<ListFolder> CreateProductMasterFolderFilter()
		{
			var domainTypeFilter = new NorrorelFilter<ListFolder>(
				x => x.DomainTypeName,
				NorrorelFilterOperator.Equal,
				BestmixDomainType.ProductMaster.Name);

			var readPermissionFilter = new NorrorelFilter<ListFolder>(
				x => x.HasReadPermission,
				NorrorelFilterOperator.Equal,
				true);

			return new NorrorelFilter<ListFolder>(
				NorrorelBooleanOperator.And,
				domainTypeFilter,
				readPermissionFilter);
		}

		#endregion

		#endregion

		#region ProductMasterFolderSelectionsGridContext

		private void CreateProductMasterFolderSelectionsGridContext()
		{
			var gridContext = new NorrorelGridContext<ProductMasterFolderSelectionValue>();

			// The null-forgiving operator assumes each selection has its Folder loaded when the
			// grid shows it.
			gridContext.AddFieldLabel(
				NorrorelTranslateToken.Field_Code,
				x => x.Folder!.Code);

			gridContext.AddFieldLabel(
				NorrorelTranslateToken.Field_Description,
				x => x.Folder!.Description);

			gridContext.AddFieldLabel(
					NorrorelTranslateToken.Field_ExtendedDescription,
					x => x.Folder!.ExtendedDescription)
				.WithIsVisible(false);

			// A delegate rather than a copy, so the grid reads the entity's current list each time
			// it is called.
			gridContext.DynamicItems = () => _entity.ProductMasterFolderSelections;
			// The key from Build picks the stored column settings for this grid.
			gridContext.UserSettings = _parentViewModel.UserSettingsService.Controls.GetOrCreateUserSetting(_userSettingKey);
			gridContext.ContextMenuItems = new NorrorelMenuItemCollection
			{
				new NorrorelMenuButton(
					BestmixToken.Button_RemoveProductMasterFolderSelection,
					NorrorelImage.Delete,
					CommandBuilder.Create(_ => RemoveProductMasterFolderSelections(), null, Key.Delete),
					() => _parentViewModel.HasAccessUpdate),
			};

			ProductMasterFolderSelectionsGridContext = gridContext;
		}

		private void RemoveProductMasterFolderSelections()
		{
			var selectedFolders = ProductMasterFolderSelectionsGridContext.SelectedItems;

			// Nothing selected means no dialog is shown and nothing changes.
			if (selectedFolders.IsNullOrEmpty()) return;

			var answer = _parentViewModel.DialogProvider.ShowMessageBox(_parentViewModel,
				BestmixToken.MsgBox_RemoveSelectedFolders,
				BestmixToken.MsgBox_RemoveSelectedFoldersTitle,
				MsgBoxButton.YesNo,
				MsgBoxImage.Question);

			// Compared with true, so answering No, or a dialog that returns no answer, leaves the
			// selections untouched.
			if (answer == true)
			{
				_entity.ProductMasterFolderSelections.RemoveRange(selectedFolders);
			}
		}

		#endregion

		#endregion

		#region public functions

		public static ProductSelectionsViewModel<TParentViewModel, TEntity> Build(TParentViewModel parentViewModel,
			NorrorelUserSettingKey userSettingKey)
		{
			var viewModel = new ProductSelectionsViewModel<TParentViewModel, TEntity>(parentViewModel, userSettingKey);
			// Each step needs only the fields set by the constructor; the grid context must exist
			// before its remove command runs.
			viewModel.CreateOptionFormContext();
			viewModel.CreateButtons();
			viewModel.CreateProductMasterFolderSelectionsGridContext();

			return viewModel;
		}

		public void Dispose()
		{
			// Only the button collection is released here; the form and grid contexts are not
			// disposed.
			Buttons?.Dispose();
		}

		#endregion
	}
}
