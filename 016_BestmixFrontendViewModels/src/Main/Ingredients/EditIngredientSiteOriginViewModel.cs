/*
 * Lets the user pick the sites for one ingredient and edit that ingredient's origin values per
 * site in a grid. OnInitialized loads the sites and builds the button bar, the site selection, the
 * folder navigation and the grid, in that order. OnViewLoaded then restores the saved site
 * selection and opens the data tab if any ids were saved. Opening the data tab fetches rows for
 * the ids in SelectedSites through CalculateIngredientSiteOriginRows. Row edits are sent with
 * SetIngredientSiteOriginValues, and Save sends changed rows with SaveIngredientSiteOriginValues.
 * SelectedSites, ValueRows and the selection-changed flag carry state between these steps.
 */
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ButtonBar;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Ingredients;
using Bestmix.Domain.Dtos.Ingredients;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using System.Windows.Threading;

namespace Bestmix.Frontend.ViewModels.Main.Ingredients;

public class EditIngredientSiteOriginViewModel : ViewModelBase, IHasEntity<Ingredient>, IHasButtonBar, ICanSaveAndClose, IHasWindowUserSetting
{
	/// <summary>
	/// Set by OnEntitySelectionUpdated and cleared by RefreshData, so the next visit to the data
	/// tab recalculates the rows for the new site set. ApplyUserSetting never sets it, so there a
	/// reload happens only while ValueRows is still null.
	/// </summary>
	private bool _siteSelectionChanged;

	public EditIngredientSiteOriginViewModel(Ingredient ingredient)
	{
		Entity = ingredient;
		// The caption parameter is the ingredient code and description joined by " - ", for
		// example "ING01 - Wheat".
		DisplayToken = BestmixToken.UILabel_SiteOriginAssignment.WithParams(Entity.Code + " - " + Entity.DescriptionOrNoDescription);
		// Both numbers go to GetOrCreateUserSettingForWindow together with the key; the grid
		// layout setting below is looked up the same way, without numbers.
		WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.Ingredient_SiteOriginEdit_Window, 800, 600);
		GridLayoutUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Ingredient_SiteOriginEdit_GridLayout);
	}

	IDomainObject IHasEntity.Entity => Entity;
	public Ingredient Entity { get; }

	private bool _isNewlyCreatedEntity;

	public bool IsNewlyCreatedEntity
	{
		get => _isNewlyCreatedEntity;
		set
		{
			if (_isNewlyCreatedEntity == value)
				return;
			_isNewlyCreatedEntity = value;
			OnPropertyChanged(nameof(IsNewlyCreatedEntity));
		}
	}

	private bool _isViewMode;

	public bool IsViewMode
	{
		get => _isViewMode;
		set
		{
			if (_isViewMode == value)
				return;
			_isViewMode = value;
			// CanSave is derived from IsViewMode, so bound save controls are told to re-read it as
			// well.
			OnPropertyChanged(nameof(CanSave));
			OnPropertyChanged(nameof(IsViewMode));
		}
	}

	private NorrorelMenuItemCollection _buttons;

	public NorrorelMenuItemCollection Buttons
	{
		get => _buttons;
		set
		{
			if (Equals(_buttons, value))
				return;
			_buttons = value;
			OnPropertyChanged(nameof(Buttons));
		}
	}

	public string ButtonBarAutomationID => AutomationIdHelper.GetAutomationIdForToolBar(NorrorelTranslateToken.Navigation_Details);

	public async Task<bool> Save()
	{
		// A null ValueRows means the data tab has not loaded rows yet, so it counts as nothing to
		// save and no server call is made.
		if (ValueRows == null || ValueRows.Any(x => x.HasPendingChanges) == false)
			return true;

		// Only rows with pending changes are serialized and sent.
		await ExecuteFunction(ApiFunction.SaveIngredientSiteOriginValues, Entity, new FunctionArgument().WithJsonObject(ValueRows.Where(x => x.HasPendingChanges)));
		// After saving, the rows are recalculated for the current sites, and every new row takes a
		// snapshot so HasPendingChanges is false until the next edit. An exception from either
		// call propagates out of Save; otherwise Save returns true.
		ValueRows = (await ExecuteFunction(ApiFunction.CalculateIngredientSiteOriginRows, Entity, new FunctionArgument().WithIntList(SelectedSites))).Result.Json.FromJson<List<IngredientSiteOriginAssignmentRow>>();
		ValueRows.ForEach(r => r.SetSnapshot());
		return true;
	}

	public bool CanSave => !IsViewMode;

	public async Task SaveAndClose()
	{
		// The window closes only when Save reports true.
		if (await Save())
			await this.TryCloseAsync();
	}

	public override Task<bool> HasPendingChanges()
	{
		// True only when rows exist, at least one changed since its snapshot, and the view is not
		// in view mode.
		return Task.FromResult(ValueRows.IsNullOrEmpty() == false && ValueRows.Any(r => r.HasPendingChanges) && IsViewMode == false);
	}

	public override async Task<bool> HandlePendingChanges(Func<Task> confirmAction = null, Func<Task> denyAction = null)
	{
		// Save is passed as the confirm action. The site selection is then stored as a JSON list
		// of ids, for example [3, 7], whatever the result was.
		var result = await base.HandlePendingChanges(Save);
		UserSettingsService.Data.SetValueForKey(SelectionUserSettingsKey, SelectedSites.ToList().ToJson(), false);
		return result;
	}

	public ControlUserSetting GridLayoutUserSetting { get; }
	public WindowUserSetting WindowUserSetting { get; }

	private string _selectionUserSettingsKey;

	protected string SelectionUserSettingsKey
	{
		get => _selectionUserSettingsKey;
		set
		{
			if (string.Equals(_selectionUserSettingsKey, value, StringComparison.Ordinal))
				return;
			_selectionUserSettingsKey = value;
			OnPropertyChanged(nameof(SelectionUserSettingsKey));
		}
	}

	/// <summary>
	/// Ids read back from the user setting in ApplyUserSetting; an empty list there selects the
	/// selection tab.
	/// </summary>
	private List<int> _selectionUserSettings;

	public override NorrorelTranslateToken DisplayToken { get; }
	public override NorrorelImage Image => BestmixImage.SiteOrigin;

	private List<ListSite> _sites;

	/// <summary>
	/// The full site list from the API, kept so CreateSiteSelection can filter it.
	/// </summary>
	private List<ListSite> Sites
	{
		get => _sites;
		set
		{
			if (Equals(_sites, value))
				return;
			_sites = value;
			OnPropertyChanged(nameof(Sites));
		}
	}

	public NorrorelTranslateToken SitesToken => BestmixDomainType.Site.TranslateTokenPlural;
	public NorrorelImage SiteImage => BestmixDomainType.Site.Image;
	public NorrorelTranslateToken OriginsToken => BestmixDomainType.Origin.TranslateTokenPlural;
	public NorrorelImage OriginImage => BestmixDomainType.Origin.Image;

	private ISelectEntityViewModel<ListSite> _siteSelectionViewModel;

	public ISelectEntityViewModel<ListSite> SiteSelectionViewModel
	{
		get => _siteSelectionViewModel;
		set
		{
			if (Equals(_siteSelectionViewModel, value))
				return;
			_siteSelectionViewModel = value;
			OnPropertyChanged(nameof(SiteSelectionViewModel));
		}
	}

	private FolderNavigationViewModel<ListSite> _siteFolderNavigationViewModel;

	public FolderNavigationViewModel<ListSite> SiteFolderNavigationViewModel
	{
		get => _siteFolderNavigationViewModel;
		set
		{
			if (Equals(_siteFolderNavigationViewModel, value))
				return;
			_siteFolderNavigationViewModel = value;
			OnPropertyChanged(nameof(SiteFolderNavigationViewModel));
		}
	}

	private NorrorelGridContext<IngredientSiteOriginAssignmentRow> _gridContext;

	public NorrorelGridContext<IngredientSiteOriginAssignmentRow> GridContext
	{
		get => _gridContext;
		set
		{
			if (Equals(_gridContext, value))
				return;
			_gridContext = value;
			OnPropertyChanged(nameof(GridContext));
		}
	}

	private List<IngredientSiteOriginAssignmentRow> _valueRows;

	public List<IngredientSiteOriginAssignmentRow> ValueRows
	{
		get => _valueRows;
		set
		{
			if (Equals(_valueRows, value))
				return;
			_valueRows = value;
			OnPropertyChanged(nameof(ValueRows));
		}
	}

	/// <summary>
	/// Ids of the checked sites and the argument for CalculateIngredientSiteOriginRows. It is
	/// changed in place with Clear and AddRange, which do not go through the setter and so raise no
	/// notification.
	/// </summary>
	private HashSet<int> _selectedSites = [ ];

	private HashSet<int> SelectedSites
	{
		get => _selectedSites;
		set
		{
			if (Equals(_selectedSites, value))
				return;
			_selectedSites = value;
			OnPropertyChanged(nameof(SelectedSites));
		}
	}

	private int _selectedTabIndex;

	public int SelectedTabIndex
	{
		get => _selectedTabIndex;
		set
		{
			if (_selectedTabIndex == value)
				return;
			_selectedTabIndex = value;
			OnPropertyChanged(nameof(SelectedTabIndex));
		}
	}

	/// <summary>
	/// Tab positions compared with SelectedTabIndex: 0 is the site selection and 1 is the
	/// assignment grid.
	/// </summary>
	private const int TabIndexSelection = 0;
	private const int TabIndexData = 1;

	public override async Task OnInitialized()
	{
		await base.OnInitialized();
		SelectionUserSettingsKey = UserSettingKey.UserSettingsIngredient_OriginSiteSelection.Name;
		CreateButtonBar();
		// Sites must be loaded before CreateSiteSelection filters them. The folder navigation
		// reads SiteSelectionViewModel.SelectedItems, so the selection is built first.
		Sites = (await ApiClient.GetListObjects<ListSite>()).ToList();
		CreateSiteSelection();
		CreateSiteFolderNavigation();
		CreateGridContext();
	}

	public override async Task OnViewLoaded()
	{
		await base.OnViewLoaded();
		// Runs after the view has loaded, so the selection control and folder tree already exist
		// when the checked state is applied.
		await ApplyUserSetting();
	}

	private async Task ApplyUserSetting()
	{
		// A missing or empty setting deserializes to null and becomes an empty list.
		_selectionUserSettings = UserSettingsService.Data.GetValueForKey(SelectionUserSettingsKey).FromJson<List<int>>() ?? [ ];
		SelectedSites.Clear();
		SelectedSites.AddRange(_selectionUserSettings);
		// The restored ids become the control's checked state, and the folder tree is then rebuilt
		// from the items the control reports as selected.
		await SiteSelectionViewModel.ApplyCheckedStateForSelection(SelectedSites.ToList());
		await SiteFolderNavigationViewModel.Repopulate(SiteSelectionViewModel.SelectedItems);

		// With at least one saved id the data tab opens directly. The handler is called explicitly
		// because setting the index only raises a property notification.
		SelectedTabIndex = _selectionUserSettings.Any() ? TabIndexData : TabIndexSelection;
		await SelectedTabChanged();
	}

	public async Task SelectedTabChanged()
	{
		// Only the data tab needs rows; switching to the selection tab does nothing.
		if (SelectedTabIndex == TabIndexData)
			await RefreshData();
	}

	private void CreateButtonBar()
	{
		var buttons = new NorrorelMenuItemCollection();
		// The numbers 10, 20 and 50 are passed to the builder, and each can-execute lambda returns
		// true. Save permission is exposed separately through CanSave.
		var saveAndCloseButton = ButtonBuilder.CreateSaveCloseButton(this, () => true, 10);
		var saveButton = ButtonBuilder.CreateSaveButton(this, () => true, 20);
		var closeButton = ButtonBuilder.CreateCloseButton(this, () => true, 50);

		buttons.Add(saveAndCloseButton);
		buttons.Add(saveButton);
		buttons.Add(closeButton);

		Buttons = buttons;
	}

	private void CreateSiteSelection()
	{
		// Drops the entry with Id -1 and sites without read permission, then keeps only sites
		// where the user may update IngredientSiteOrigin through SiteId.
		var customItems = Sites.Where(s => s.Id != -1 && s.HasReadPermission).ToList();
		customItems = Permissions.FilterForGivenDomainTypeSecurityProperty(customItems, BestmixDomainType.IngredientSiteOrigin ,nameof(IngredientOrigin.SiteId), EntityPermission.Update);

		var entityContext = new SelectFromListContext<ListSite>
		{
			CustomItems = customItems,
			GridOptions = new SelectGridOptions().WithOnlyCodeAndDescriptionHeaders()
		};

		var vm = SelectEntityViewModelFactory.CreateInstance(true, null, null, null, null, null, entityContext, false, false);
		vm.EntitySelectionUpdated = OnEntitySelectionUpdated;
		SiteSelectionViewModel = vm;
	}

	/// <summary>
	/// Runs when the checked sites change. With unsaved rows it asks Yes/No/Cancel first. Yes saves
	/// the changed rows under a wait cursor and busy indicator, then drops the rows. No drops them
	/// without saving. Cancel returns null: the control is re-checked from the old SelectedSites
	/// and the method returns with nothing changed. Dropping the rows makes RefreshData fetch them
	/// again.
	/// </summary>
	private async Task OnEntitySelectionUpdated()
	{
		if (ValueRows != null && ValueRows.Any(x => x.HasPendingChanges))
		{
			var sendDetailsConfirmation = DialogProvider.ShowMessageBox(this, NorrorelTranslateToken.MsgBox_SavePendingChanges_Default,
				 NorrorelTranslateToken.MsgBox_SavePendingChangesTitle, MsgBoxButton.YesNoCancel, MsgBoxImage.Question);

			switch (sendDetailsConfirmation)
			{
				case true:
					using (WaitCursor.CreateWaitCursor(false))
					using (var waitSpinner = new BusyIndicator(this))
					{
						await ExecuteFunction(ApiFunction.SaveIngredientSiteOriginValues, Entity, new FunctionArgument().WithJsonObject(ValueRows.Where(x => x.HasPendingChanges)));
					}

					ValueRows = null;
					break;

				case false:
					ValueRows = null;
					break;

				default:
					SiteSelectionViewModel.ClearSelection();
					await SiteSelectionViewModel.ApplyCheckedStateForSelection(SelectedSites.ToList());
					return;
			}
		}

		// Set even when nothing was pending. If SelectedItems is null, SelectedSites keeps its old
		// ids although the flag is set.
		_siteSelectionChanged = true;

		if (SiteSelectionViewModel.SelectedItems != null)
		{
			SelectedSites.Clear();
			SelectedSites.AddRange(SiteSelectionViewModel.SelectedItems.Select(entity => entity.Id));
			await SiteFolderNavigationViewModel.Repopulate(SiteSelectionViewModel.SelectedItems);
		}
	}

	private void CreateSiteFolderNavigation()
	{
		// Passes the current selected items together with the callback that filters the grid when
		// the folder changes.
		SiteFolderNavigationViewModel = new FolderNavigationViewModel<ListSite>(SiteSelectionViewModel.SelectedItems, CurrentFolderChanged);
	}

	private void CurrentFolderChanged(NorrorelTranslateToken arg1, IFolder folder, IEnumerable<int> ids)
	{
		// A folder whose HierarchicalId is not -1 filters rows on Site.FolderId against that
		// folder's Id. A null folder, or one with HierarchicalId -1, filters against the ids list
		// passed in.
		GridContext.FixedFilter = folder is { HierarchicalId: not -1 } ?
			new NorrorelFilter<IngredientSiteOriginAssignmentRow>(x => x.IngredientOrigin.Site.FolderId, folder.Id) :
			new NorrorelFilter<IngredientSiteOriginAssignmentRow>(x => x.IngredientOrigin.Site.FolderId, ids);
	}

	private void CreateGridContext()
	{
		var ctx = new NorrorelGridContext<IngredientSiteOriginAssignmentRow>();
		ctx.AddSubEntityLookupEditFields(x => x.IngredientOrigin.Site);
		ctx.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.IngredientOrigin.Site.Folder.DisplayValue);
		// The origin column shows the display value one way. Its button runs AssignOriginValues
		// when CanExecute allows it, and IsReadOnly makes the field read-only row by row.
		ctx.AddFieldCommandEdit(BestmixToken.Field_Origin, x => x.IngredientOrigin.DisplayValue, CommandBuilder.CreateAsync(AssignOriginValues, CanExecute), false).WithIsOneWayBinding(true).WithDynamicIsReadonly<IngredientSiteOriginAssignmentRow>(x => x.IsReadOnly).WithCommandButtonTooltip(BestmixToken.Button_AssignOriginValues);
		// A lambda, so the grid reads whichever list ValueRows holds at the moment, including
		// lists replaced after a save or refresh.
		ctx.DynamicItems = () => ValueRows;

		// Context Menu
		ctx.ContextMenuItems = new NorrorelMenuItemCollection
		{
				new NorrorelMenuButton(NorrorelTranslateToken.Button_SetAll, NorrorelImage.Copy, CommandBuilder.CreateAsync(CopyOriginAssignments), () => true)
		};

		ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Ingredient_SiteOriginEdit_ItemsGrid);

		GridContext = ctx;
	}

	private bool CanExecute(object arg)
	{
		// With no grid, no selected row or a read-only row, the comparison is false, because a
		// null result never equals false.
		return GridContext?.SelectedItem?.IsReadOnly == false;
	}

	/// <summary>
	/// Copies the origin values of the selected row into every editable row with a different
	/// DomainKey, so the source row and read-only rows stay untouched. The changed origins are sent
	/// with SetIngredientSiteOriginValues, and then every row refreshes its display value. Nothing
	/// happens without a selected row or when the user answers No.
	/// </summary>
	private async Task CopyOriginAssignments()
	{
		var selectedRow = GridContext.SelectedItem;
		if (selectedRow != null)
		{
			var dr = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_SetAllSiteSelectedOrigins.WithParams(selectedRow.IngredientOrigin.Site.Code + " - " + selectedRow.IngredientOrigin.Site.DescriptionOrNoDescription), BestmixToken.MsgBox_SetAllSelections, MsgBoxButton.YesNo, MsgBoxImage.Question);
			if (dr == true)
			{
				var usedItems = ValueRows.Where(r => r.IsReadOnly == false && r.IngredientOrigin.DomainKey != selectedRow.IngredientOrigin.DomainKey).ToList();
				usedItems.ForEach(r => r.IngredientOrigin.OriginValues.OverwriteFrom(selectedRow.IngredientOrigin.OriginValues));
				await ExecuteFunction(ApiFunction.SetIngredientSiteOriginValues, Entity, new FunctionArgument().WithJsonObject(usedItems.Select(r => r.IngredientOrigin).ToList()));
				ValueRows.ForEach(r => r.UpdateDisplayValue());
			}
		}
	}

	private async Task AssignOriginValues(object parameter)
	{
		if (parameter is IngredientSiteOriginAssignmentRow row)
		{
			// The dialog is handed the row's OriginValues and titled with the site code and
			// description.
			var dlg = new OriginValuesEditControlViewModel(BestmixToken.UILabel_AssignSiteOriginValues.WithParams(row.IngredientOrigin.Site.Code + " - " + row.IngredientOrigin.Site.DescriptionOrNoDescription), row.IngredientOrigin.OriginValues);
			await Dispatcher.CurrentDispatcher.InvokeAsync(async () =>
			{
				// Only a confirmed dialog refreshes the row's display and sends this single origin
				// to the server.
				if (await DialogProvider.ShowDialog(dlg, this))
				{
					row.UpdateDisplayValue();
					await ExecuteFunction(ApiFunction.SetIngredientSiteOriginValues, Entity, new FunctionArgument().WithJsonObject(new List<IngredientSiteOrigin> { row.IngredientOrigin }));
				}
			});
		}
	}

	private async Task RefreshData()
	{
		// Rows are fetched only the first time or after the site selection changed. The flag is
		// cleared before the call, and every fetched row takes a snapshot as the baseline for
		// HasPendingChanges.
		if (ValueRows == null || _siteSelectionChanged)
		{
			_siteSelectionChanged = false;
			ValueRows = (await ExecuteFunction(ApiFunction.CalculateIngredientSiteOriginRows, Entity, new FunctionArgument().WithIntList(SelectedSites))).Result.Json.FromJson<List<IngredientSiteOriginAssignmentRow>>();
			ValueRows.ForEach(r => r.SetSnapshot());
		}
		// Runs on every visit to the data tab, even when no rows were fetched.
		SiteFolderNavigationViewModel.SelectFolders();
	}
}
