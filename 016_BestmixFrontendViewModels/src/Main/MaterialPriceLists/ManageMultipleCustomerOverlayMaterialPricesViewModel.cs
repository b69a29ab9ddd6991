/*
 * Lets the user pick several customers on a selection tab and then edit each customer's price
 * overlays for ingredients, recipes and products in up to three grids, with one band of price
 * columns per selected customer. OnInitialized restores the saved customer selection and layout
 * settings, builds the customer picker and the currency selector, and OnViewLoaded then opens the
 * data tab straight away when a saved selection exists. Rows are reloaded and grids rebuilt only
 * when the data tab is activated after the customer selection changed. Every selection change
 * first settles pending edits (save, discard or cancel). HandlePendingChanges writes the selected
 * customer ids back to user settings as JSON.
 */
using System.Collections;
using System.Linq.Expressions;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Dialog;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.Replace;
using Bestmix.Frontend.ViewModels.Dtos.PriceOverlay;
using Bestmix.Frontend.ViewModels.Main.Products.Helpers;
using Caliburn.Micro;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Frontend.Enums.Dialog;

namespace Bestmix.Frontend.ViewModels.Main.MaterialPriceLists
{
  /// <summary>
  /// The row lists, grid contexts, filter view models, visibility flags and the overlay helper used
  /// here are inherited; this class adds the multi-customer selection and the per-customer column
  /// bands.
  /// </summary>
  public class ManageMultipleCustomerOverlayMaterialPricesViewModel : ManageCustomerOverlayMaterialPricesViewModelBase
  {
    /// <summary>
    /// Number of decimals for every customer price column in the three grids.
    /// </summary>
    private readonly int _priceValuesDecimals;
    /// <summary>
    /// Customer ids read from user settings as JSON; they choose the initial tab and seed the
    /// initial checked customers, after being filtered to the customers the user may read.
    /// </summary>
    private List<int>? _customerSelectionUserSettings;
    /// <summary>
    /// The selection that is currently in effect: it drives data loading and the customer column
    /// bands, and it restores the picker's checked state when a selection change is cancelled; a
    /// set, so a repeated id counts once.
    /// </summary>
    private HashSet<int> SelectedCustomerIds { get; } = new HashSet<int>();

    public NorrorelTranslateToken SelectionTabToken =>
      BestmixDomainType.Customer.TranslateTokenPlural;

    public NorrorelTranslateToken DataTabToken =>
      BestmixToken.Navigation_Prices;

    private IControlUserSetting? gridLayoutUserSetting;

    public IControlUserSetting? GridLayoutUserSetting
    {
      get => gridLayoutUserSetting;
      set
      {
        // The equality check keeps change notifications from firing when the same instance is
        // assigned again.
        if (Equals(gridLayoutUserSetting, value)) return;
        gridLayoutUserSetting = value;
        OnPropertyChanged();
      }
    }

    private ISelectEntityViewModel<ListCustomer>? entitySelectionViewModel;

    public ISelectEntityViewModel<ListCustomer>? EntitySelectionViewModel
    {
      get => entitySelectionViewModel;
      set
      {
        if (Equals(entitySelectionViewModel, value)) return;
        entitySelectionViewModel = value;
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// The same key is read in OnInitialized and written in HandlePendingChanges.
    /// </summary>
    private NorrorelUserSettingKey CustomerSelectionUserSettingsKey =>
      UserSettingKey.MaterialPriceListOverlay_MultipleCustomers_CustomerSelection;

    private NorrorelFormContext2<ManageMultipleCustomerOverlayMaterialPricesViewModel>? _visualCurrencyContext;

    public NorrorelFormContext2<ManageMultipleCustomerOverlayMaterialPricesViewModel>?
      VisualCurrencyContext
    {
      get => _visualCurrencyContext;
      set
      {
        if (Equals(_visualCurrencyContext, value)) return;
        _visualCurrencyContext = value;
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// Tab 0 is the customer selection and tab 1 (TabIndexData) the price grids.
    /// </summary>
    private const int TabIndexSelection = 0;
    private int _selectedTabIndex;
    private const int TabIndexData = 1;

    public int SelectedTabIndex
    {
      get => _selectedTabIndex;
      set
      {
        if (_selectedTabIndex == value) return;
        _selectedTabIndex = value;
        // Both properties are derived from the tab index, so they are re-announced here; otherwise
        // the reset command would keep its state from the previous tab.
        OnPropertyChanged(nameof(IsTabIndexDataSelected));
        OnPropertyChanged(nameof(CanExecuteResetOverlays));
        OnPropertyChanged();
      }
    }

    private int _selectedSubTabIndex;

    public int SelectedSubTabIndex
    {
      get => _selectedSubTabIndex;
      set
      {
        if (_selectedSubTabIndex == value) return;
        _selectedSubTabIndex = value;
        OnPropertyChanged();
      }
    }

    private bool IsTabIndexDataSelected =>
      SelectedTabIndex == TabIndexData;

    public override NorrorelTranslateToken DisplayToken { get; }

    public override NorrorelImage Image =>
      BestmixImage.CustomerPrice;

    /// <summary>
    /// Starts true so the first activation of the data tab loads rows; set to true again after
    /// every accepted customer selection change.
    /// </summary>
    private bool _customerSelectionChanged = true;

    public ManageMultipleCustomerOverlayMaterialPricesViewModel(
      MaterialPriceList entity,
      int priceValuesDecimals,
      AllProductsCache allProductsCache) : base(entity, allProductsCache)
    {
      DisplayToken = BestmixToken
        .UiLabel_MaterialPriceListOverlayTitle
        .WithParams(BestmixDomainType.Customer.TranslateToken, entity.DisplayValue);

      _priceValuesDecimals = priceValuesDecimals;
    }

    /// <summary>
    /// Hides the inherited method and only reacts to the data tab; as async void it returns to its
    /// caller before loading finishes.
    /// </summary>
    new public async void SelectedTabChanged()
    {
      if (SelectedTabIndex == TabIndexData)
      {
        await OnDataTabActivated();
      }
    }

    public override async Task OnInitialized()
    {
      using (WaitCursor.CreateWaitCursor()) using (new BusyIndicator(this))
      {
        await base.OnInitialized();
        // A null result from FromJson becomes an empty list, which
        // CreateCustomerSelectionViewModel relies on when it dereferences the list with !.
        _customerSelectionUserSettings =
          UserSettingsService.Data.GetValueForKey(CustomerSelectionUserSettingsKey.Name)
            .FromJson<List<int>>() ?? [];

        GridLayoutUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(
          UserSettingKey.MaterialPriceListOverlay_MultipleCustomers_GridLayout);

        // The window defaults to 1400 by 700 when no setting exists yet.
        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(
          UserSettingKey.MaterialPriceListOverlay_MultipleCustomers_Dialog, 1400d, 700d);
        CreateButtonBar();

        // Must run after the saved selection is read above, because it intersects that list with
        // the available customers.
        await CreateCustomerSelectionViewModel();
        // Sets VisualCurrency, which LoadDataRows dereferences when the data tab is first shown.
        await InitializeVisualCurrency();
      }
    }

    public override async Task OnViewLoaded()
    {
      await base.OnViewLoaded();

      // With a saved selection such as [12, 40], the view opens on tab 1 and loads data; with an
      // empty one it opens on the selection tab.
      SelectedTabIndex = _customerSelectionUserSettings?.Any() == true
        ? TabIndexData
        : TabIndexSelection;

      // The setter does not trigger loading itself, so the handler is called explicitly to load
      // data when the data tab was chosen.
      SelectedTabChanged();
    }

    private async Task OnDataTabActivated()
    {
      // Rows and grids are rebuilt only when the selection changed since the last load; switching
      // tabs back and forth otherwise keeps the loaded rows and unsaved edits.
      if (_customerSelectionChanged)
      {
        // Dropping the old contexts removes column bands built for the previous customers before
        // the new ones are created.
        IngredientGridContext = null;
        RecipeGridContext = null;
        ProductGridContext = null;

        // Cleared before the await, so a second activation while loading is still running skips
        // the reload.
        _customerSelectionChanged = false;

        await LoadDataRows();

        // Each grid is built only for a visible price tab, running its filter query before its
        // grid context is created.
        if (IsIngredientPricesTabVisible)
        {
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
    /// Enabled only on the data tab and only when at least one of the three row lists has rows.
    /// </summary>
    public override bool CanExecuteResetOverlays =>
      IsTabIndexDataSelected &&
      (IngredientRows.Count > 0
       || RecipeRows.Count > 0
       || ProductRows.Count > 0);

    protected override void ResetOverlays()
    {
      // GetValueOrDefault turns a null dialog result into false, so closing the box resets
      // nothing.
      if (DialogProvider.ShowMessageBox(
        this,
        BestmixToken.MsgBox_ResetMaterialOverlaysOfAllPriceOverlays,
        title: BestmixToken.UILabel_ResetOverlays).GetValueOrDefault())
      {
        using (WaitCursor.CreateWaitCursor())
        {
          // Each list is replaced by the copy returned from ResetOverlaysForMaterial, so the row
          // properties are reassigned rather than left as the same list instances.
          IngredientRows = ResetOverlaysForMaterial(IngredientRows);
          RecipeRows = ResetOverlaysForMaterial(RecipeRows);
          ProductRows = ResetOverlaysForMaterial(ProductRows);
        }
      }
    }

    /// <summary>
    /// Returns a new list holding the same row objects; the overlays inside those rows are changed
    /// in place, and each row's inheritance is recomputed after its overlays are reset.
    /// </summary>
    private List<CustomerPriceOverlayMaterialRow<TListObject>> ResetOverlaysForMaterial<TListObject>(
      List<CustomerPriceOverlayMaterialRow<TListObject>> inputRows)
      where TListObject : class, IListObject
    {
      List<CustomerPriceOverlayMaterialRow<TListObject>> rows = [..inputRows];
      foreach (var row in rows)
      {
        // Overlays keyed by customer id -1 are left as they are, matching the exclusion of id -1
        // from the selectable customers.
        foreach (var overlay in row.OverlaysByCustomerId.Values.Where(o => o.CustomerId != -1))
        {
          overlay.ReplacePriceValue(
            NorrorelReplaceDialogOption.ReplaceWith.Name,
            null, null); // passing null will reset to original
        }

        _overlayPricesHelper.ApplyOverlayInheritance(row.OverlaysByCustomerId);
      }

      return rows;
    }

    /// <summary>
    /// Builds the customer picker from customers with read permission, excluding id -1 and further
    /// filtered by the permission rule on the overlay domain type's CustomerId property. Saved ids
    /// are kept only if still available: saved [3, 7, 9] with available {3, 9} gives an initial
    /// selection of {3, 9}.
    /// </summary>
    private async Task CreateCustomerSelectionViewModel()
    {
      var allCustomers = (await ApiClient.GetListObjects<ListCustomer>())
        .Where(s => s.Permission.HasFlag(EntityPermission.Read) && s.Id != -1)
        .ToList();

      allCustomers = Permissions.FilterForGivenDomainTypeSecurityProperty(
        allCustomers,
        BestmixDomainType.MaterialPriceListCustomerOverlay,
        "CustomerId",
        EntityPermission.Read).ToList();

      var customerIds = allCustomers.Select(s => s.Id).ToHashSet();

      // The ! relies on OnInitialized having assigned the list before this call.
      var initialSelectedItems = _customerSelectionUserSettings!
        .Where(customerIds.Contains)
        .ToList();

      SelectedCustomerIds.Clear();
      SelectedCustomerIds.AddRange(initialSelectedItems);

      var selectItemsContext = new SelectFromListContext<ListCustomer>
      {
        CustomItems = allCustomers,
        GridOptions = new SelectGridOptions().WithOnlyCodeAndDescriptionHeaders()
      };

      // The current SelectedCustomerIds set is handed to the factory together with the customer
      // list context.
      var selectionViewModel = SelectEntityViewModelFactory
        .CreateInstance<ListCustomer>(
          true, null, null, null, null, null,
          selectItemsContext,
          false, false,
          SelectedCustomerIds,
          null, false, null, false, true);

      // Routes every selection change through the pending-changes handling in
      // OnCustomerSelectionChanged.
      selectionViewModel.EntitySelectionUpdated = OnCustomerSelectionChanged;

      selectionViewModel.SetParentConductor(this);
      EntitySelectionViewModel = selectionViewModel;
    }

    /// <summary>
    /// Settles unsaved edits before a new customer selection takes effect. Yes saves, No restores
    /// every overlay in all three lists to its original persisted value, and any other result
    /// (Cancel or a closed box giving null) restores the previous checked state and returns without
    /// marking the selection changed.
    /// </summary>
    private async Task OnCustomerSelectionChanged()
    {
      if (await HasPendingChanges())
      {
        bool? result = DialogProvider.ShowMessageBox(
          this,
          NorrorelTranslateToken.MsgBox_SavePendingChanges_Default,
          NorrorelTranslateToken.MsgBox_SavePendingChangesTitle,
          MsgBoxButton.YesNoCancel,
          MsgBoxImage.Quest);


        if (result == true)
        {
          await SaveChanges();
        }
        else if (result == false)
        {
          // Changes are discarded --> Reset current values to saved values
          foreach (var row in IngredientRows)
          {
            foreach (var overlay in row.OverlaysByCustomerId.Values)
            {
              overlay.CurrentPersistedValue = overlay.OriginalPersistedValue;
            }
          }
          foreach (var row in RecipeRows)
          {
            foreach (var overlay in row.OverlaysByCustomerId.Values)
            {
              overlay.CurrentPersistedValue = overlay.OriginalPersistedValue;
            }
          }
          foreach (var row in ProductRows)
          {
            foreach (var overlay in row.OverlaysByCustomerId.Values)
            {
              overlay.CurrentPersistedValue = overlay.OriginalPersistedValue;
            }
          }
        }
        else // Cancel
        {
          // Reset selection to previous selection
          EntitySelectionViewModel!.ClearSelection();
          // SelectedCustomerIds still holds the previous selection here, because it is updated
          // only at the end of this method.
          await EntitySelectionViewModel.ApplyCheckedStateForSelection(
            SelectedCustomerIds.ToList());
          return;
        }
      }

      // Rows are not reloaded now; the next activation of the data tab reloads them.
      _customerSelectionChanged = true;

      // When SelectedItems is null, the previous ids are kept even though the change flag has
      // already been set.
      if (EntitySelectionViewModel!.SelectedItems != null)
      {
        SelectedCustomerIds.Clear();
        SelectedCustomerIds.AddRange(
          EntitySelectionViewModel.SelectedItems.Select(entity => entity.Id));
      }
    }

    /// <summary>
    /// Loads all currency units and selects the one stored in VisualCurrencyUserSetting; that id
    /// must be among the returned units, since First throws when none matches.
    /// </summary>
    private async Task InitializeVisualCurrency()
    {
      var filter = new ApiFilter()
      {
        { nameof(ListUnit.DomainSubTypeName), BestmixUnitType.CurrencyUnit.Name },
      };

      var currencies = await ApiClient.GetListObjects<ListUnit>(filter);

      var visualCurrencyId = VisualCurrencyUserSetting;
      var visualCurrency = currencies.First(x => x.Id == visualCurrencyId);
      VisualCurrency = visualCurrency;

      CreateVisualCurrencyFormContext(currencies);
    }

    /// <summary>
    /// Builds a label-less lookup bound to VisualCurrency that cannot be cleared or set to null, so
    /// a currency is always present for LoadDataRows; user edits go to OnVisualCurrencySelected.
    /// </summary>
    private void CreateVisualCurrencyFormContext(IEnumerable<ListUnit> currencies)
    {
      var baseForm = new NorrorelFormContext2<ManageMultipleCustomerOverlayMaterialPricesViewModel>(this);

      var currencyGridContext = GridContextBuilder.CreateLookupEditContext(currencies);
      baseForm
        .AddFieldLookupedit<ListUnit>(
          NorrorelTranslateToken.Empty,
          m => m.VisualCurrency,
          currencyGridContext,
          displayWidth: DisplayWidth.Width150,
          onFieldUserEdited: OnVisualCurrencySelected)
        .WithWatermarkToken(BestmixToken.Field_Currency)
        .WithHideClear(true)
        .WithAllowNullInput(false);

      baseForm.ShowLabels = false;
      VisualCurrencyContext = baseForm;
    }

    private async Task LoadDataRows()
    {
      using (new BusyIndicator(this, IngredientGridContext))
      {
        // The helper receives a snapshot list of the selected ids plus the cached material lists,
        // and returns the three row lists in the chosen visual currency.
        var result = await _overlayPricesHelper
          .LoadDataRowsForMultipleCustomerPrices(
            SelectedCustomerIds.ToList(),
            Entity!,
            VisualCurrency!.Id,
            CachedListIngredients,
            CachedListRecipes,
            CachedListProducts);

        IngredientRows = result.IngredientRows;
        RecipeRows = result.RecipeRows;
        ProductRows = result.ProductRows;
      }
    }

    /// <summary>
    /// Builds the ingredient grid: material columns in a fixed unnamed band, then one band with a
    /// price column for each selected customer. Captions are read from the first row only, so an
    /// empty row list gives a grid without customer bands. Every row's OverlaysByCustomerId must
    /// contain each selected id, since the indexer is used without a check.
    /// </summary>
    private void SetIngredientGridContext()
    {
      var gridContext = new NorrorelGridContext<CustomerPriceOverlayMaterialRow<ListIngredient>>
      {
        GridBands = new NorrorelObservableCollection<NorrorelGridBand>()
      };

      gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Material.Code);
      gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Material.DescriptionText);
      gridContext
        .AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Material.ExtendedDescriptionText)
        .WithIsVisible(false);
      gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Material.Folder.DisplayValue);
      gridContext.AddFieldLabel(BestmixToken.Field_Unit, x => x.DisplayUnit);

      var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.Empty)
        .WithIsFixed(true);

      // Runs before any price column exists, so only the material columns go into the fixed band.
      gridContext.GridFields.ForEach(x => x.Band = emptyBand);
      gridContext.GridBands.Add(emptyBand);

      var firstRow = IngredientRows.FirstOrDefault();
      if (firstRow != null)
        foreach (var customerId in SelectedCustomerIds)
        {
          // The lambdas below capture this id, so each column reads and edits its own customer's
          // overlay.
          var escapeCustomerId = customerId;
          var customerIdAsString = customerId.ToString();

          var overlayValue = firstRow.OverlaysByCustomerId[customerId];
          // A customer with code "C100" and description "Bakery" gets the caption "C100 - Bakery".
          string caption = $"{overlayValue.Customer.Code} - {overlayValue.Customer.DescriptionOrNoDescription}";

          // The band's user setting is keyed by the id text, for example id 42 gives "42".
          var band = new NorrorelGridBand(NorrorelTranslateToken.FromText(caption))
            .WithHasDynamicUserSetting(customerIdAsString);

          gridContext.GridBands.Add(band);

          // Editable numeric column rounded to _priceValuesDecimals; each cell's read-only state
          // comes from its overlay, and the decorator gets the overlay together with the id it
          // inherits from.
          var priceField = gridContext.AddFieldNumeric(
              BestmixToken.Field_Price,
              x => x.OverlaysByCustomerId[escapeCustomerId].VisualValue,
              true, _priceValuesDecimals)
            .WithDynamicIsReadonly<CustomerPriceOverlayMaterialRow<ListIngredient>>(
              x => x.OverlaysByCustomerId[escapeCustomerId].IsReadonly)
            .WithDecorator<CustomerPriceOverlayMaterialRow<ListIngredient>>(x => _overlayPricesHelper
                .ValueDecorating(x.CurrentRow.OverlaysByCustomerId[escapeCustomerId]),
              x => x.OverlaysByCustomerId[escapeCustomerId].InheritedFromCustomerId)
            .WithIsSortable(false)
            .WithHasDynamicUserSetting(customerIdAsString, (string)BestmixToken.Field_Price);

          // Column-wide replace opens the replace dialog for this customer only, titled with the
          // band caption.
          priceField.OnColumnReplaceValues =
            x => ReplacePriceValue<ListIngredient>(x, escapeCustomerId, caption);

          // Cell edits go to the helper together with the customer id they belong to.
          priceField.OnGridCellUserEdited =
            x => _overlayPricesHelper.ValueEdited<ListIngredient>(x, escapeCustomerId);
          priceField.Band = band;
        }

      gridContext.ShowAutoFilterRow = true;
      // These delegates return the current property values on each call, so reassigning
      // IngredientRows (as ResetOverlays does) is reflected in the grid.
      gridContext.DynamicItems = () => IngredientRows;
      gridContext.DynamicFixedFilter = () => IngredientPricesFilter;
      gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(
        UserSettingKey.MaterialPriceListOverlay_MultipleCustomers_IngredientPricesGrid);

      IngredientGridContext = gridContext;
    }

    /// <summary>
    /// Same layout as the ingredient grid, plus a site column and optional version, status and
    /// default columns controlled by application settings.
    /// </summary>
    private void SetRecipeGridContext()
    {
      var gridContext = new NorrorelGridContext<CustomerPriceOverlayMaterialRow<ListRecipe>>
      {
        GridBands = new NorrorelObservableCollection<NorrorelGridBand>()
      };

      gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Material.Code);
      gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Material.DescriptionText);
      gridContext
        .AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Material.ExtendedDescriptionText)
        .WithIsVisible(false);
      gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Material.Folder.DisplayValue);
      gridContext.AddFieldLabel(BestmixToken.Field_Site, x => x.Material.Site.DescriptionText);

      if (ApplicationSettings.UseRecipeVersions)
      {
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Version, x => x.Material.Version);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_VersionInformation,
          x => x.Material.VersionInformation);
      }

      if (ApplicationSettings.UseStatuses)
      {
        gridContext.AddFieldLabel(BestmixToken.Field_Status,
          x => x.Material.Status.DescriptionOrNoDescription);
      }

      // Kept apart from the first version block so the status column sits between the version
      // columns and the default checkbox.
      if (ApplicationSettings.UseRecipeVersions)
      {
        gridContext.AddFieldCheckBox(BestmixToken.Field_Default, (x => x.Material.ActiveVersion));
      }

      gridContext.AddFieldLabel(BestmixToken.Field_Unit, x => x.DisplayUnit);

      var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.Empty)
        .WithIsFixed(true);

      gridContext.GridFields.ForEach(x => x.Band = emptyBand);
      gridContext.GridBands.Add(emptyBand);

      var firstRow = RecipeRows.FirstOrDefault();
      if (firstRow != null)
        foreach (var customerId in SelectedCustomerIds)
        {
          var escapeCustomerId = customerId;
          var customerIdAsString = customerId.ToString();

          var overlayValue = firstRow.OverlaysByCustomerId[customerId];
          string caption =
            $"{overlayValue.Customer.Code} - {overlayValue.Customer.DescriptionOrNoDescription}";

          var band = new NorrorelGridBand(NorrorelTranslateToken.FromText(caption))
            .WithHasDynamicUserSetting(customerIdAsString);

          gridContext.GridBands.Add(band);

          var priceField = gridContext.AddFieldNumeric(
              BestmixToken.Field_Price,
              x => x.OverlaysByCustomerId[escapeCustomerId].VisualValue,
              true, _priceValuesDecimals)
            .WithDynamicIsReadonly<CustomerPriceOverlayMaterialRow<ListRecipe>>(
              x => x.OverlaysByCustomerId[escapeCustomerId].IsReadonly)
            .WithDecorator<CustomerPriceOverlayMaterialRow<ListRecipe>>(x => _overlayPricesHelper.ValueDecorating(
                x.CurrentRow.OverlaysByCustomerId[escapeCustomerId]),
              x => x.OverlaysByCustomerId[escapeCustomerId].InheritedFromCustomerId)
            .WithIsSortable(false)
            .WithHasDynamicUserSetting(customerIdAsString, (string)BestmixToken.Field_Price);

          priceField.OnColumnReplaceValues =
            x => ReplacePriceValue<ListRecipe>(x, escapeCustomerId, caption);

          priceField.OnGridCellUserEdited =
            x => _overlayPricesHelper.ValueEdited<ListRecipe>(x, escapeCustomerId);
          priceField.Band = band;
        }

      gridContext.ShowAutoFilterRow = true;
      gridContext.DynamicItems = () => RecipeRows;
      gridContext.DynamicFixedFilter = () => RecipePricesFilter;
      gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(
        UserSettingKey.MaterialPriceListOverlay_MultipleCustomers_RecipePricesGrid);

      RecipeGridContext = gridContext;
    }


    /// <summary>
    /// Same layout as the recipe grid, except that the version columns and the active checkbox are
    /// always shown.
    /// </summary>
    private void SetProductGridContext()
    {
      var gridContext = new NorrorelGridContext<CustomerPriceOverlayMaterialRow<ListProduct>>
      {
        GridBands = new NorrorelObservableCollection<NorrorelGridBand>()
      };

      gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Material.Code);
      gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Material.DescriptionText);
      gridContext
        .AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Material.ExtendedDescriptionText)
        .WithIsVisible(false);
      gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Material.Folder.DisplayValue);
      gridContext.AddFieldLabel(BestmixToken.Field_Site, x => x.Material.Site.DescriptionText);
      gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Version, x => x.Material.Version);
      gridContext.AddFieldLabel(NorrorelTranslateToken.Field_VersionInformation,
        x => x.Material.VersionInformation);

      if (ApplicationSettings.UseStatuses)
      {
        gridContext.AddFieldLabel(BestmixToken.Field_Status,
          x => x.Material.Status.DescriptionOrNoDescription);
      }

      gridContext.AddFieldCheckBox(BestmixToken.Field_Active, x => x.Material.ActiveVersion);
      gridContext.AddFieldLabel(BestmixToken.Field_Unit, x => x.DisplayUnit);

      var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.Empty)
        .WithIsFixed(true);

      gridContext.GridFields.ForEach(x => x.Band = emptyBand);
      gridContext.GridBands.Add(emptyBand);

      var firstRow = ProductRows.FirstOrDefault();
      if (firstRow != null)
        foreach (var customerId in SelectedCustomerIds)
        {
          var escapeCustomerId = customerId;
          var customerIdAsString = customerId.ToString();

          var overlayValue = firstRow.OverlaysByCustomerId[customerId];
          string caption =
            $"{overlayValue.Customer.Code} - {overlayValue.Customer.DescriptionOrNoDescription}";

          var band = new NorrorelGridBand(NorrorelTranslateToken.FromText(caption))
            .WithHasDynamicUserSetting(customerIdAsString);

          gridContext.GridBands.Add(band);

          var priceField = gridContext.AddFieldNumeric(
              BestmixToken.Field_Price,
              x => x.OverlaysByCustomerId[escapeCustomerId].VisualValue,
              true, _priceValuesDecimals)
            .WithDynamicIsReadonly<CustomerPriceOverlayMaterialRow<ListProduct>>(
              x => x.OverlaysByCustomerId[escapeCustomerId].IsReadonly)
            .WithDecorator<CustomerPriceOverlayMaterialRow<ListProduct>>(x => _overlayPricesHelper
                .ValueDecorating(x.CurrentRow.OverlaysByCustomerId[escapeCustomerId]),
              x => x.OverlaysByCustomerId[escapeCustomerId].InheritedFromCustomerId)
            .WithIsSortable(false)
            .WithHasDynamicUserSetting(customerIdAsString, (string)BestmixToken.Field_Price);

          priceField.OnColumnReplaceValues =
            x => ReplacePriceValue<ListProduct>(x, escapeCustomerId, caption);

          priceField.OnGridCellUserEdited =
            x => _overlayPricesHelper.ValueEdited<ListProduct>(x, escapeCustomerId);
          priceField.Band = band;
        }

      gridContext.ShowAutoFilterRow = true;
      gridContext.DynamicItems = () => ProductRows;
      gridContext.DynamicFixedFilter = () => ProductPricesFilter;
      gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(
        UserSettingKey.MaterialPriceListOverlay_MultipleCustomers_ProductPricesGrid);

      ProductGridContext = gridContext;
    }

    /// <summary>
    /// Does nothing for a null or empty selection of rows. The dialog callback applies the chosen
    /// option to the given customer's overlay in each row and recomputes that row's inheritance;
    /// the row and overlay pairs are collected into a list before the loop runs.
    /// </summary>
    private async Task ReplacePriceValue<TListObject>(IList rows, int customerId, string caption)
      where TListObject : class, IListObject
    {
      if (rows != null && rows.Count > 0)
      {
        var viewModel = new ReplaceNumericalDialogViewModel(
          BestmixToken.UiLabel_ReplacePriceValue.WithParams(caption),
          ReplaceInputType.NumericalRounded,
          inputFields =>
          {
            foreach (var (row, overlay) in rows.Cast<CustomerPriceOverlayMaterialRow<TListObject>>()
                       .Select(x => (Row: x, Overlay: x.OverlaysByCustomerId[customerId])).ToList())
            {
              overlay.ReplacePriceValue(
                inputFields.SelectedReplaceOptionName,
                inputFields.NumericDoubleInput,
                inputFields.NumericDoubleOldValue);

              _overlayPricesHelper.ApplyOverlayInheritance(row.OverlaysByCustomerId);
            }

            return Task.CompletedTask;
          });

        await DialogProvider.ShowDialog(viewModel);
      }
    }

    /// <summary>
    /// The base handling always receives Save as its confirm action; the arguments given to this
    /// method are not passed on.
    /// </summary>
    public override async Task<bool> HandlePendingChanges(
      Func<Task>? confirmAction = null,
      Func<Task>? denyAction = null)
    {
      var result = await base.HandlePendingChanges(Save);

      // The selection is stored whatever the result, so the next opening restores these customers
      // and starts on the data tab when any exist.
      UserSettingsService.Data.SetValueForKey(
        CustomerSelectionUserSettingsKey.Name,
        SelectedCustomerIds.ToList().ToJson());

      return result;
    }

    /// <summary>
    /// Always true here; saving is not tied to the selected tab or to the selection.
    /// </summary>
    public override bool CanSave => true;

    /// <summary>
    /// Gives the base class a fresh list of the ids currently in effect.
    /// </summary>
    protected override List<int> GetSelectedCustomersIds() =>
      SelectedCustomerIds.ToList();
  }
}
