/*
 * Lets a user edit the prices that several sites lay over one material price list, for
 * ingredients, recipes and products, in a two-tab dialog. The first tab picks sites from those the
 * user may update. The second tab shows grids with one column band per selected site.
 * OnInitialized restores the stored site selection, grid and window settings and the display
 * currency. Site changes only set a flag, and the rows and grids are rebuilt when the data tab is
 * next activated. Price edits, column-wide replaces and resets change each site overlay in place,
 * and the base class helper then recomputes inheritance across sites.
 */
using System.Collections;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Dialog;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Enums.Dialog;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Ingredients;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.IngredientPricelistOverlays;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.Replace;
using Bestmix.Frontend.ViewModels.Dtos.PriceOverlay;
using Bestmix.Frontend.ViewModels.Main.Products.Helpers;


namespace Bestmix.Frontend.ViewModels.Main.MaterialPriceLists;

/// <summary>
/// The entity and product cache go to the base class. The decimals count is kept here for the
/// numeric grid columns.
/// </summary>
public class ManageMultipleSiteOverlayMaterialPricesViewModel(MaterialPriceList entity, int priceValuesDecimals, AllProductsCache allProductsCache) : ManageSiteOverlayMaterialPricesViewModelBase(entity, allProductsCache)
{
	/// <summary>
	/// Used as the decimal count of every price and fixed-cost column built below.
	/// </summary>
	private readonly int _priceValuesDecimals = priceValuesDecimals;
	/// <summary>
	/// Null until OnInitialized reads it from user settings. CreateSiteSelectionViewModel
	/// dereferences it with `!`, so it must run after that read.
	/// </summary>
	private List<int>? _siteSelectionUserSettings;

	/// <summary>
	/// Positions of the two tabs. SelectedTabChanged compares SelectedTabIndex against these
	/// values.
	/// </summary>
	private const int TabIndexSelection = 0;
	private const int TabIndexData = 1;

	public NorrorelTranslateToken SelectionTabToken => BestmixDomainType.Site.TranslateTokenPlural;
	public NorrorelTranslateToken DataTabToken => BestmixToken.Navigation_Prices;

	public IControlUserSetting? GridLayoutUserSetting
	{
		get;
		set
		{
			if (Equals(field, value)) return;
			field = value;
			OnPropertyChanged();
		}
	}

	public ISelectEntityViewModel<ListSite>? EntitySelectionViewModel
	{
		get;
		set
		{
			if (Equals(field, value)) return;
			field = value;
			OnPropertyChanged();
		}
	}

	/// <summary>
	/// The working site selection. The grid builders, LoadDataRows, ResetOverlays and
	/// GetSelectedSitesIds all read it. Being a set, a site id appears at most once, and iteration
	/// order decides the order of the site bands.
	/// </summary>
	private HashSet<int> SelectedSiteIds
	{
		get;
	} = [];

	private NorrorelUserSettingKey SiteSelectionUserSettingsKey => UserSettingKey.MaterialPriceListOverlay_MultipleSites_SiteSelection;

	public NorrorelFormContext2<ManageMultipleSiteOverlayMaterialPricesViewModel>? VisualCurrencyContext
	{
		get;
		set
		{
			if (Equals(field, value)) return;
			field = value;
			OnPropertyChanged();
		}
	}

	public int SelectedTabIndex
	{
		get;
		set
		{
			if (field == value) return;
			field = value;
			OnPropertyChanged();
		}
	}

	public int SelectedSubTabIndex
	{
		get;
		set
		{
			if (field == value) return;
			field = value;
			OnPropertyChanged();
		}
	}

	/// <summary>
	/// Computed once when the object is built, from the entity's display value at that time.
	/// </summary>
	public override NorrorelTranslateToken DisplayToken { get; } = BestmixToken.UiLabel_MaterialPriceListOverlayTitle.WithParams(BestmixDomainType.Site.TranslateToken, entity.DisplayValue);
	public override NorrorelImage Image => BestmixImage.SitePrice;

	/// <summary>
	/// Always enabled. The real check (at least one selected site) is made inside ResetOverlays,
	/// which shows a message instead of resetting.
	/// </summary>
	public override bool CanExecuteResetOverlays => true;

	/// <summary>
	/// Starts true so the first activation of the data tab loads rows even though the user has not
	/// changed the selection yet.
	/// </summary>
	private bool _siteSelectionChanged = true;

	/// <summary>
	/// Callers cannot await this method. OnViewLoaded starts the data load and returns before it
	/// finishes. Only the data tab does any work here.
	/// </summary>
	public async void SelectedTabChanged()
	{
		if (SelectedTabIndex == TabIndexData)
		{
			await OnDataTabActivated();
		}
	}

	/// <summary>
	/// The order matters. Base initialization runs first. The stored site ids are read before
	/// CreateSiteSelectionViewModel filters them. The visual currency is set last, and LoadDataRows
	/// later reads its Id.
	/// </summary>
	public override async Task OnInitialized()
	{
		using (WaitCursor.CreateWaitCursor())
		using (new BusyIndicator(this))
		{
			await base.OnInitialized();

			// sites
			_siteSelectionUserSettings = UserSettingsService.Data.GetValueForKey(SiteSelectionUserSettingsKey.Name).FromJson<List<int>>() ?? [];

			// grid layout
			GridLayoutUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.MaterialPriceListOverlay_MultipleSites_GridLayout);

			// window
			WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.MaterialPriceListOverlay_MultipleSites_Dialog, 1400, 700);

			CreateButtonBar();

			await CreateSiteSelectionViewModel();

			await InitializeVisualCurrency();
		}
	}

	public override async Task OnViewLoaded()
	{
		await base.OnViewLoaded();

		// This checks the raw stored list, not the filtered SelectedSiteIds. For example, a stored
		// [5] where site 5 is no longer valid still opens the data tab, with no site columns.
		SelectedTabIndex = _siteSelectionUserSettings.Any() ? TabIndexData : TabIndexSelection;
		// Setting the index alone does not load anything, so the handler is called explicitly
		// here.
		SelectedTabChanged();
	}

	private async Task OnDataTabActivated()
	{
		// The flag is cleared before the await, so a second activation during the load does not
		// start another load.
		if (_siteSelectionChanged)
		{
			_siteSelectionChanged = false;
			// Rows must exist before the grids are built, because the site columns are derived
			// from the first row of each list.
			await LoadDataRows();

			if (IsIngredientPricesTabVisible)
			{
				// Only visible tabs get a query and a grid context. A hidden tab's context stays
				// null after LoadDataRows cleared it.
				IngredientFilterControlViewModel.ExecuteQuery();
				SetIngredientGridContext();
			}

			if (IsRecipePricesTabVisible)
			{
				RecipeFilterControlViewModel.ExecuteQuery();
				SetRecipeGridContext();
			}

			if (IsProductPricesTabVisible)
			{
				ProductFilterControlViewModel.ExecuteQuery();
				SetProductGridContext();
			}
		}
	}

	/// <summary>
	/// True as soon as one site is selected. The grids' row lists are not consulted.
	/// </summary>
	public bool CanResetOverlays => SelectedSiteIds.Count != 0;

	protected override void ResetOverlays()
	{
		if (!CanResetOverlays)
		{
			DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_ResetOverlaysNoSelectedSite, BestmixToken.UILabel_ResetOverlays,
				MsgBoxButton.Ok, MsgBoxImage.Information);
			return;
		}

		// The message box result is compared with true, so both "No" and a null result leave the
		// rows untouched.
		var answer = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_ResetMaterialOverlaysOfAllPriceOverlays,
			BestmixToken.UILabel_ResetOverlays, MsgBoxButton.YesNo, MsgBoxImage.Question);
		if (answer == true)
		{
			using (WaitCursor.CreateWaitCursor())
			{
				// Each assignment swaps in a new list instance. The overlay objects inside were
				// already changed in place by ResetOverlaysForMaterial.
				IngredientRows = ResetOverlaysForMaterial(IngredientRows);
				RecipeRows = ResetOverlaysForMaterial(RecipeRows);
				ProductRows = ResetOverlaysForMaterial(ProductRows);
			}
		}
	}

	private List<SitePriceOverlayMaterialRow<TListObject>> ResetOverlaysForMaterial<TListObject>(List<SitePriceOverlayMaterialRow<TListObject>> inputRows) where TListObject : class, IListObject
	{
		// A shallow copy: the list is new, but its rows and their overlays are the same objects as
		// in inputRows.
		var rowsClone = inputRows.ToList();

		foreach (var row in rowsClone)
		{
			// reset all values except global
			foreach (var overlay in row.OverlaysBySiteId.Values.Where(o => o.SiteId != -1))
			{
				overlay.ReplacePriceValue(NorrorelReplaceDialogOption.ReplaceWith.Name, null, null);
				overlay.ReplaceFixedCostValue(NorrorelReplaceDialogOption.ReplaceWith.Name, null, null);
			}
			// reset inheritance
			_overlayPricesHelper.ApplyOverlayInheritance(row.OverlaysBySiteId);
		}

		return rowsClone;
	}

	private async Task CreateSiteSelectionViewModel()
	{
		// only display sites with correct permission
		var siteSelectionItems = (await ApiClient.GetListObjects<ListSite>(forceRefetch: true)).Where(s => s.Permission.HasFlag(EntityPermission.Update) && s.Id != -1).ToList();

		// filter sites of users domain type permissions
		siteSelectionItems = Permissions.FilterForGivenDomainTypeSecurityProperty(siteSelectionItems, BestmixDomainType.MaterialPriceListSiteOverlay, nameof(SitePriceOverlayValue.SiteId), EntityPermission.Update);

		// Stored ids are intersected with the valid ones. For example, stored [3, 7, 9] with valid
		// {3, 9, 12} selects {3, 9}.
		var validSiteIds = new HashSet<int>(siteSelectionItems.Select(s => s.Id));
		List<int> assignedIds = _siteSelectionUserSettings!
			.Where(validSiteIds.Contains)
			.ToList();
		SelectedSiteIds.Clear();
		SelectedSiteIds.AddRange(assignedIds);

		var context = new SelectFromListContext<ListSite>
		{
			CustomItems = siteSelectionItems,
			GridOptions = new SelectGridOptions().WithOnlyCodeAndDescriptionHeaders()
		};

		// SelectedSiteIds is passed as the initial checked set. The other positional arguments
		// belong to the factory's signature.
		var entitySelectionViewModel = SelectEntityViewModelFactory.CreateInstance<ListSite>(true, null, null, null, null, null, context, false, false, SelectedSiteIds, null, false, null, false, true);

		// Every checkbox change in the selection grid comes back through OnSiteSelectionChanged.
		entitySelectionViewModel.EntitySelectionUpdated = OnSiteSelectionChanged;
		entitySelectionViewModel.SetParentConductor(this);
		EntitySelectionViewModel = entitySelectionViewModel;
	}

	private async Task OnSiteSelectionChanged()
	{
		// With unsaved edits the user must choose. Yes saves first, and No rolls the current
		// values back to their originals. Cancel re-checks the previous sites in the list and
		// returns without touching SelectedSiteIds or the reload flag.
		if (await HasPendingChanges())
		{
			var result = DialogProvider.ShowMessageBox(this, NorrorelTranslateToken.MsgBox_SavePendingChanges_Default, NorrorelTranslateToken.MsgBox_SavePendingChangesTitle, MsgBoxButton.YesNoCancel, MsgBoxImage.Question);
			switch (result)
			{
				case true:
					await SaveChanges();
					break;
				case false:
					// The discard branch restores original values for ingredient, recipe and
					// product rows.
					foreach (var row in IngredientRows)
					{
						foreach (var overlay in row.OverlaysBySiteId.Values)
						{
							overlay.CurrentPersistedValue = overlay.OriginalPersistedValue;
							overlay.CurrentFixedCostValue = overlay.OriginalFixedCostValue;
						}
					}
					foreach (var row in RecipeRows)
					{
						foreach (var overlay in row.OverlaysBySiteId.Values)
						{
							overlay.CurrentPersistedValue = overlay.OriginalPersistedValue;
							overlay.CurrentFixedCostValue = overlay.OriginalFixedCostValue;
						}
					}
					foreach (var row in ProductRows)
					{
						foreach (var overlay in row.OverlaysBySiteId.Values)
						{
							overlay.CurrentPersistedValue = overlay.OriginalPersistedValue;
							overlay.CurrentFixedCostValue = overlay.OriginalFixedCostValue;
						}
					}
					break;
				default:
					// The list is cleared and re-checked from the unchanged SelectedSiteIds, so
					// the visible checkboxes match the selection the grids were built for.
					EntitySelectionViewModel.ClearSelection();
					await EntitySelectionViewModel.ApplyCheckedStateForSelection(SelectedSiteIds.ToList());
					return;
			}
		}

		// No reload happens here. The flag makes the next OnDataTabActivated rebuild the rows and
		// grids for the new set.
		_siteSelectionChanged = true;
		// If SelectedItems is null, the old ids remain, but the flag is still set, so the next
		// data tab visit reloads the same sites.
		if (EntitySelectionViewModel.SelectedItems != null)
		{
			SelectedSiteIds.Clear();
			SelectedSiteIds.AddRange(EntitySelectionViewModel.SelectedItems.Select(entity => entity.Id));
		}
	}

	private async Task InitializeVisualCurrency()
	{
		// Only units of the currency subtype are fetched. They serve both as the initial lookup
		// and as the lookup's choices.
		var listCurrencies = await ApiClient.GetListObjects<ListUnit>(new ApiFilter { { "DomainSubTypeName", BestmixUnitType.CurrencyUnit.Name } });
		int visualCurrencyId = VisualCurrencyUserSetting;
		// First throws if no currency carries the stored id, which stops OnInitialized at this
		// step.
		var visualCurrency = listCurrencies.First(x => x.Id == visualCurrencyId);
		VisualCurrency = visualCurrency;
		CreateVisualCurrencyFormContext(listCurrencies);
	}

	private void CreateVisualCurrencyFormContext(IEnumerable<ListUnit> currencies)
	{
		// Builds a one-field form, without labels, bound to VisualCurrency. Hiding the clear
		// button and refusing null input keep a currency always selected, because LoadDataRows
		// reads VisualCurrency.Id.
		NorrorelFormContext2<ManageMultipleSiteOverlayMaterialPricesViewModel> formContext = new(this);
		var gridContext = GridContextBuilder.CreateLookupEditContext<ListUnit>(
			currencies
		);
		formContext.AddFieldLookupedit(
			NorrorelTranslateToken.Empty,
			vm => vm.VisualCurrency,
			gridContext,
			DisplayWidth.W150,
			onFieldUserEdited: OnVisualCurrencySelected
		).WithWatermarkToken(BestmixToken.Field_Currency).WithHideClear(true).WithAllowNullInput(false);
		formContext.ShowLabels = false;
		VisualCurrencyContext = formContext;
	}

	private async Task LoadDataRows()
	{
		// The busy indicator receives IngredientGridContext as it was before the next line sets it
		// to null.
		using var _ = new BusyIndicator(this, IngredientGridContext);

		// All three grids are dropped before loading. OnDataTabActivated rebuilds them afterwards
		// for the visible tabs only.
		IngredientGridContext = null;
		RecipeGridContext = null;
		ProductGridContext = null;

		// One helper call loads the rows of all three material kinds for the selected sites,
		// priced in the visual currency and joined with the cached list objects.
		var data = await _overlayPricesHelper.LoadDataRowsForMultipleSitePrices(SelectedSiteIds.ToList(), Entity, VisualCurrency.Id, CachedListIngredients, CachedListRecipes, CachedListProducts);

		IngredientRows = data.IngredientRows;
		RecipeRows = data.RecipeRows;
		ProductRows = data.ProductRows;
	}

	private void SetIngredientGridContext()
	{
		// The leading fixed columns share one unnamed band. Then each selected site gets its own
		// captioned band holding its price column, plus a fixed-cost column when fixed costs are
		// used.
		NorrorelGridContext<SitePriceOverlayMaterialRow<ListIngredient>> gridContext = new()
		{
			GridBands = []
		};
		gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Material.Code);
		gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Material.DescriptionText);
		gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Material.ExtendedDescriptionText).WithIsVisible(false);
		gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Material.Folder.DisplayValue);
		gridContext.AddFieldLabel(BestmixToken.Field_Unit, x => x.DisplayUnit);

		//Every empty band is assigned to all fields until a non-empty band is found for that field
		NorrorelGridBand emptyBand = new NorrorelGridBand(NorrorelTranslateToken.Empty).WithIsFixed();
		// This only reaches the fields added so far. Each site column added later is given its own
		// band.
		gridContext.GridFields.ForEach(x => x.Band = emptyBand);
		gridContext.GridBands.Add(emptyBand);

		// The first row is used only to read each site's code and description for the caption.
		// With no rows, no site columns are added.
		var firstRow = IngredientRows.FirstOrDefault();
		if (firstRow != null)
		{
			foreach (var siteId in SelectedSiteIds)
			{
				var escapeSiteId = siteId;
				// The string form of the id keys the per-site user settings of the band and its
				// columns, so each site keeps its own layout.
				var escapeSiteIdStr = siteId.ToString();
				// The indexer requires every row to hold an overlay for every selected site. A
				// missing key throws in the column getters as well.
				var overlay = firstRow.OverlaysBySiteId[escapeSiteId];
				var caption = $"{overlay.Site.Code} - {overlay.Site.DescriptionOrNoDescription}";

				// band with site caption
				var band = new NorrorelGridBand(NorrorelTranslateToken.FromText(caption)).WithHasDynamicUserSetting(escapeSiteIdStr);
				gridContext.GridBands.Add(band);

				// price
				var fl = gridContext.AddFieldNumeric(BestmixToken.Field_Price, x => x.OverlaysBySiteId[escapeSiteId].VisualValue, true, _priceValuesDecimals).WithDynamicIsReadonly<SitePriceOverlayMaterialRow<ListIngredient>>(x => x.OverlaysBySiteId[escapeSiteId].IsReadonly).WithDecorator<SitePriceOverlayMaterialRow<ListIngredient>>(x => _overlayPricesHelper.ValueDecorating(x.CurrentRow.OverlaysBySiteId[escapeSiteId]), x => x.OverlaysBySiteId[escapeSiteId].InheritedFromSiteId)
					.WithIsSortable(false)
					.WithHasDynamicUserSetting(escapeSiteIdStr, BestmixToken.Field_Price);
				// Replacing a whole column opens the dialog for this site only, with the band
				// caption in its title.
				fl.OnColumnReplaceValues = (x) => ReplacePriceValue<ListIngredient>(x, escapeSiteId, caption);
				fl.OnGridCellUserEdited = (x) => _overlayPricesHelper.ValueEdited<ListIngredient>(x, escapeSiteId);
				fl.Band = band;

				// fixed costs
				if (ApplicationSettings.UseFixedCosts)
				{
					var fclms = gridContext.AddFieldNumeric(BestmixToken.Field_FixedCost, x => x.OverlaysBySiteId[escapeSiteId].VisualFixedCostValue, true, _priceValuesDecimals).WithDynamicIsReadonly<SitePriceOverlayMaterialRow<ListIngredient>>(x => x.OverlaysBySiteId[escapeSiteId].IsReadonly)
						.WithIsSortable(false)
						.WithHasDynamicUserSetting(escapeSiteIdStr, BestmixToken.Field_FixedCost);
					fclms.OnColumnReplaceValues = (x) => _overlayPricesHelper.ReplaceFixedCostValue(x, escapeSiteId, caption);
					fclms.OnGridCellUserEdited = (x) => _overlayPricesHelper.FixedCostValueEdited(x, escapeSiteId);
					fclms.Band = band;
				}
			}
		}

		gridContext.ShowAutoFilterRow = true;
		// These are lambdas, so the grid always reads the current list. A reassignment such as the
		// one in ResetOverlays is picked up without rebuilding the context.
		gridContext.DynamicItems = () => IngredientRows;
		gridContext.DynamicFixedFilter = () => IngredientPricesFilter;
		gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.MaterialPriceListOverlay_MultipleSites_IngredientPricesGrid);
		IngredientGridContext = gridContext;
	}

	private void SetRecipeGridContext()
	{
		// Same layout as the ingredient grid, plus a site column, optional version and status
		// columns, and no fixed costs.
		NorrorelGridContext<SitePriceOverlayMaterialRow<ListRecipe>> gridContext = new()
		{
			GridBands = []
		};
		gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Material.Code);
		gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Material.DescriptionText);
		gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Material.ExtendedDescriptionText).WithIsVisible(false);
		gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Material.Folder.DisplayValue);
		gridContext.AddFieldLabel(BestmixToken.Field_Site, x => x.Material.Site.DescriptionText);
		if (ApplicationSettings.UseRecipeVersions)
		{
			gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Version, x => x.Material.Version);
			gridContext.AddFieldLabel(NorrorelTranslateToken.Field_VersionInformation, x => x.Material.VersionInformation);
		}
		if (ApplicationSettings.UseStatuses)
		{
			gridContext.AddFieldLabel(BestmixToken.Field_Status, x => x.Material.Status.DescriptionOrNoDescription);
		}

		if (ApplicationSettings.UseRecipeVersions)
		{
			// The checkbox reads ActiveVersion, and it is shown only when recipe versions are
			// enabled.
			gridContext.AddFieldCheckBox(BestmixToken.Field_Default, x => x.Material.ActiveVersion);
		}
		gridContext.AddFieldLabel(BestmixToken.Field_Unit, x => x.DisplayUnit);

		//Every empty band is assigned to all fields until a non-empty band is found for that field
		NorrorelGridBand emptyBand = new NorrorelGridBand(NorrorelTranslateToken.Empty).WithIsFixed();
		gridContext.GridFields.ForEach(x => x.Band = emptyBand);
		gridContext.GridBands.Add(emptyBand);

		var firstRow = RecipeRows.FirstOrDefault();
		if (firstRow != null)
		{
			foreach (var siteId in SelectedSiteIds)
			{
				var escapeSiteId = siteId;
				var escapeSiteIdStr = siteId.ToString();
				var overlay = firstRow.OverlaysBySiteId[escapeSiteId];
				var caption = $"{overlay.Site.Code} - {overlay.Site.DescriptionOrNoDescription}";

				// band with site caption
				var band = new NorrorelGridBand(NorrorelTranslateToken.FromText(caption)).WithHasDynamicUserSetting(escapeSiteIdStr);
				gridContext.GridBands.Add(band);

				// price
				var fl = gridContext.AddFieldNumeric(BestmixToken.Field_Price, x => x.OverlaysBySiteId[escapeSiteId].VisualValue, true, _priceValuesDecimals).WithDynamicIsReadonly<SitePriceOverlayMaterialRow<ListRecipe>>(x => x.OverlaysBySiteId[escapeSiteId].IsReadonly).WithDecorator<SitePriceOverlayMaterialRow<ListRecipe>>(x => _overlayPricesHelper.ValueDecorating(x.CurrentRow.OverlaysBySiteId[escapeSiteId]), x => x.OverlaysBySiteId[escapeSiteId].InheritedFromSiteId)
					.WithIsSortable(false)
					.WithHasDynamicUserSetting(escapeSiteIdStr, BestmixToken.Field_Price);
				fl.OnColumnReplaceValues = (x) => ReplacePriceValue<ListRecipe>(x, escapeSiteId, caption);
				fl.OnGridCellUserEdited = (x) => _overlayPricesHelper.ValueEdited<ListRecipe>(x, escapeSiteId);
				fl.Band = band;
			}
		}

		gridContext.ShowAutoFilterRow = true;
		gridContext.DynamicItems = () => RecipeRows;
		gridContext.DynamicFixedFilter = () => RecipePricesFilter;
		gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.MaterialPriceListOverlay_MultipleSites_RecipePricesGrid);
		RecipeGridContext = gridContext;
	}

	private void SetProductGridContext()
	{
		NorrorelGridContext<SitePriceOverlayMaterialRow<ListProduct>> gridContext = new()
		{
			GridBands = []
		};
		gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Material.Code);
		gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Material.DescriptionText);
		gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Material.ExtendedDescriptionText).WithIsVisible(false);
		gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Material.Folder.DisplayValue);
		gridContext.AddFieldLabel(BestmixToken.Field_Site, x => x.Material.Site.DescriptionText);
		// Unlike recipes, products always show version columns, whatever the recipe-version
		// setting.
		gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Version, x => x.Material.Version);
		gridContext.AddFieldLabel(NorrorelTranslateToken.Field_VersionInformation, x => x.Material.VersionInformation);
		if (ApplicationSettings.UseStatuses)
		{
			gridContext.AddFieldLabel(BestmixToken.Field_Status, x => x.Material.Status.DescriptionOrNoDescription);
		}
		gridContext.AddFieldCheckBox(BestmixToken.Field_Active, x => x.Material.ActiveVersion);
		gridContext.AddFieldLabel(BestmixToken.Field_Unit, x => x.DisplayUnit);

		//Every empty band is assigned to all fields until a non-empty band is found for that field
		NorrorelGridBand emptyBand = new NorrorelGridBand(NorrorelTranslateToken.Empty).WithIsFixed();
		gridContext.GridFields.ForEach(x => x.Band = emptyBand);
		gridContext.GridBands.Add(emptyBand);

		var firstRow = ProductRows.FirstOrDefault();
		if (firstRow != null)
		{
			foreach (var siteId in SelectedSiteIds)
			{
				var escapeSiteId = siteId;
				var escapeSiteIdStr = siteId.ToString();
				var overlay = firstRow.OverlaysBySiteId[escapeSiteId];
				var caption = $"{overlay.Site.Code} - {overlay.Site.DescriptionOrNoDescription}";

				// band with site caption
				var band = new NorrorelGridBand(NorrorelTranslateToken.FromText(caption)).WithHasDynamicUserSetting(escapeSiteIdStr);
				gridContext.GridBands.Add(band);

				// price
				var fl = gridContext.AddFieldNumeric(BestmixToken.Field_Price, x => x.OverlaysBySiteId[escapeSiteId].VisualValue, true, _priceValuesDecimals).WithDynamicIsReadonly<SitePriceOverlayMaterialRow<ListProduct>>(x => x.OverlaysBySiteId[escapeSiteId].IsReadonly).WithDecorator<SitePriceOverlayMaterialRow<ListProduct>>(x => _overlayPricesHelper.ValueDecorating(x.CurrentRow.OverlaysBySiteId[escapeSiteId]), x => x.OverlaysBySiteId[escapeSiteId].InheritedFromSiteId)
					.WithIsSortable(false)
					.WithHasDynamicUserSetting(escapeSiteIdStr, BestmixToken.Field_Price);
				fl.OnColumnReplaceValues = (x) => ReplacePriceValue<ListProduct>(x, escapeSiteId, caption);
				fl.OnGridCellUserEdited = (x) => _overlayPricesHelper.ValueEdited<ListProduct>(x, escapeSiteId);
				fl.Band = band;
			}
		}

		gridContext.ShowAutoFilterRow = true;
		gridContext.DynamicItems = () => ProductRows;
		gridContext.DynamicFixedFilter = () => ProductPricesFilter;
		gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.MaterialPriceListOverlay_MultipleSites_ProductPricesGrid);
		ProductGridContext = gridContext;
	}

	/// <summary>
	/// Does nothing when no rows are given. Otherwise it opens a numeric replace dialog. On
	/// confirmation, the chosen option and values are applied to the given site's overlay in each
	/// passed row.
	/// </summary>
	private async Task ReplacePriceValue<TListObject>(IList rows, int siteId, string caption) where TListObject : class, IListObject
	{
		if (rows != null && rows.Count > 0)
		{
			ReplaceNumericalDialogViewModel vm = new(
				BestmixToken.UiLabel_ReplacePriceValue.WithParams(caption),
				ReplaceInputType.NumericalDoubleInput,
				inputFields =>
				{
					// The rows are cast to the grid's row type and the pairs are materialised
					// before any overlay changes. A row of another type makes the cast throw.
					foreach (var (row, overlay) in rows.Cast<SitePriceOverlayMaterialRow<TListObject>>().Select(x => (x, x.OverlaysBySiteId[siteId])).ToList())
					{
						overlay.ReplacePriceValue(inputFields!.SelectedReplaceOptionName,
							inputFields.NumericDoubleInput!,
							inputFields.NumericDoubleOldValue);
						// Inheritance is recomputed per row right after its value changes, so
						// other sites of that row reflect the new value.
						_overlayPricesHelper.ApplyOverlayInheritance(row.OverlaysBySiteId);
					}
					return Task.CompletedTask;
				});
			await DialogProvider.ShowDialog(vm);
		}
	}

	public override async Task<bool> HandlePendingChanges(Func<Task>? confirmAction = null, Func<Task>? denyAction = null)
	{
		// The confirm and deny arguments are not forwarded; Save is always passed as the confirm
		// action. The site selection is stored whatever the result, so an unsaved price edit does
		// not stop the selection from being remembered.
		var result = await base.HandlePendingChanges(Save);
		UserSettingsService.Data.SetValueForKey(SiteSelectionUserSettingsKey.Name, SelectedSiteIds.ToList().ToJson());
		return result;
	}

	/// <summary>
	/// Always true, so saving is never blocked by this class.
	/// </summary>
	public override bool CanSave => true;

	/// <summary>
	/// Returns a copy, so the caller cannot change SelectedSiteIds through the returned list.
	/// </summary>
	protected override List<int> GetSelectedSitesIds() => SelectedSiteIds.ToList();
}
