/*
 * Backs a dialog for editing one material price list's site overlays: the user picks one site, and
 * ingredient, recipe and product grids show one price band per site returned by the loader.
 * OnInitialized runs the steps in a fixed order. It loads the permitted sites and chooses a
 * default, builds the site selector, resolves the display currency, and then loads the rows. The
 * grids are built from those rows, and only the selected site's columns receive edit handlers.
 * Switching site asks about pending changes first, then re-runs the filter queries and rebuilds
 * all three grids.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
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
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.IngredientPricelistOverlays;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.Replace;
using Bestmix.Frontend.ViewModels.Dtos.PriceOverlay;
using Bestmix.Frontend.ViewModels.Main.Products.Helpers;

namespace Bestmix.Frontend.ViewModels.Main.MaterialPriceLists;

/// <summary>
/// Edits the overlay of the currently selected site only. Other sites appear as bands for
/// comparison, and their values can serve as the source of a replace operation.
/// </summary>
public class ManageSingleSiteOverlayMaterialPricesViewModel : ManageSiteOverlayMaterialPricesViewModelBase
{
    #region Fields

    /// <summary>
    /// Sentinel site id for the general band. It gets a translated caption and setting name, has no
    /// column replace action, is never chosen as the default site, and is filtered out of the site
    /// selector.
    /// </summary>
    private const int GeneralSiteId = -1;
    /// <summary>
    /// Second sentinel site id. It is never chosen as the default selected site.
    /// </summary>
    private const int MatrixSiteId = -2;

    /// <summary>
    /// Decimal places used by the price and fixed cost columns.
    /// </summary>
    private readonly int _priceValuesDecimals;
    /// <summary>
    /// Decimal places used by the minimum and maximum consumption columns.
    /// </summary>
    private readonly int _consumptionDecimals;
    /// <summary>
    /// Unit text inserted into the minimum and maximum column headers. When it is empty, the plain
    /// Minimum and Maximum tokens are used instead.
    /// </summary>
    private readonly string _unitDescription;

    private INorrorelFormContext? _selectSiteFormContext;
    /// <summary>
    /// Site whose overlay is being edited. Its Id drives CanSave, CanExecuteResetOverlays, which
    /// columns are editable and which overlays are reset.
    /// </summary>
    private Bestmix.Domain.ListObjects.ListSite _selectedSite;
    private NorrorelFormContext2<ManageSingleSiteOverlayMaterialPricesViewModel>? _visualCurrencyFormContext;
    /// <summary>
    /// Sites the user may read and may access through the overlay security property. It feeds both
    /// the default selection and the site lookup.
    /// </summary>
    private List<ListSite> _cachedListSites = new();

    #endregion

    #region Properties

    /// <summary>
    /// Permission is checked for the selected site on this price list. The getter reads
    /// SelectedSite.Id, so it needs a selected site.
    /// </summary>
    public override bool CanSave => _overlayPricesHelper.HasUpdatePermissionForSiteOverlay(SelectedSite.Id, Entity.Id);

    public INorrorelFormContext? SelectSiteFormContext
    {
        get => _selectSiteFormContext;
        set
        {
            if (object.Equals(_selectSiteFormContext, value))
            {
                return;
            }
            _selectSiteFormContext = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(SelectSiteFormContext)));
        }
    }

    public ListSite SelectedSite
    {
        get => _selectedSite;
        // Equal values are ignored, so assigning the current site raises no notifications.
        // SelectedSiteChanged relies on this when it restores the old site after a cancel.
        set
        {
            if (object.Equals(_selectedSite, value))
            {
                return;
            }
            _selectedSite = value;
            // CanSave and CanExecuteResetOverlays are computed from SelectedSite, so bindings on
            // them are refreshed here as well.
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(CanSave)));
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(CanExecuteResetOverlays)));
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(SelectedSite)));
        }
    }

    public List<ListSite> CachedListSites
    {
        get => _cachedListSites;
        set
        {
            if (object.Equals(_cachedListSites, value))
            {
                return;
            }
            _cachedListSites = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(CachedListSites)));
        }
    }

    public NorrorelFormContext2<ManageSingleSiteOverlayMaterialPricesViewModel>? VisualCurrencyContext
    {
        get => _visualCurrencyFormContext;
        set
        {
            if (object.Equals(_visualCurrencyFormContext, value))
            {
                return;
            }
            _visualCurrencyFormContext = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(VisualCurrencyContext)));
        }
    }

    public override NorrorelTranslateToken DisplayToken { get; }

    public override NorrorelImage Image => BestmixDomainType.MaterialPriceListSiteOverlay.Image;

    /// <summary>
    /// Uses the same permission check as CanSave. Resetting only touches the selected site's
    /// overlays.
    /// </summary>
    public override bool CanExecuteResetOverlays => _overlayPricesHelper.HasUpdatePermissionForSiteOverlay(SelectedSite.Id, Entity.Id);

    #endregion

    #region Ctor + init

    /// <summary>
    /// Stores the formatting and option settings that the grid builders read later. It creates the
    /// working data set that supplies the remembered site id, and loads the window size setting
    /// with a default of 1400 by 700. The title is built from the price list's code and
    /// description.
    /// </summary>
    public ManageSingleSiteOverlayMaterialPricesViewModel(MaterialPriceList entity, int priceValuesDecimals, int consumptionDecimals, string unitDescription, bool hasRequiredMultiblendOption, AllProductsCache allProductsCache) : base(entity, allProductsCache)
    {
        _priceValuesDecimals = priceValuesDecimals;
        _consumptionDecimals = consumptionDecimals;
        _unitDescription = unitDescription;
        _hasRequiredMultiblendOption = hasRequiredMultiblendOption;
        _workingDataSet = new WorkingDataSet(ClientContext);
        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.MaterialPriceListOverlay_SingleSite_Dialog, 1400, 700);
        DisplayToken = BestmixToken.UiLabel_MaterialPriceListOverlayTitle.WithParams(BestmixDomainType.Site.TranslateToken, $"{Entity.Code} - {Entity.DescriptionOrNoDescription}");
    }

    /// <summary>
    /// Order matters here. LoadPossibleSites sets SelectedSite and CachedListSites, which the site
    /// selector and the grids read. InitializeVisualCurrency sets VisualCurrency, whose Id
    /// LoadDataRows passes to the loader.
    /// </summary>
    public override async Task OnInitialized()
    {
        using (WaitCursor.CreateWaitCursor())
        {
            using (new BusyIndicator(this))
            {
                await base.OnInitialized();
                await LoadPossibleSites();
                CreateButtonBar();

                await CreateAndSetSiteSelectionFormContext();
                await InitializeVisualCurrency();
                await LoadDataRows();
            }
        }
    }

    /// <summary>
    /// The three grid contexts are cleared before loading, so the view shows no stale columns while
    /// the rows are fetched. The loader returns rows for all three material kinds together with the
    /// list of site ids to show as bands. Each grid is then rebuilt from those ids.
    /// </summary>
    private async Task LoadDataRows()
    {
        using (new BusyIndicator(this, this))
        {
            IngredientGridContext = null;
            RecipeGridContext = null;
            ProductGridContext = null;

            // Rows are priced in the visual currency and built from the cached ingredient, recipe
            // and product lists of the base class.
            SitePriceData data = await _overlayPricesHelper.LoadDataRowsForSingleSitePrices(SelectedSite.Id, Entity, VisualCurrency.Id, CachedListIngredients, CachedListRecipes, CachedListProducts);

            IngredientRows = data.IngredientRows;
            RecipeRows = data.RecipeRows;
            ProductRows = data.ProductRows;

            SetIngredientGridContext(data.SiteIds);
            SetRecipeGridContext(data.SiteIds);
            SetProductGridContext(data.SiteIds);
        }
    }

    /// <summary>
    /// Fixed label columns go first. Then, for each site id the helper allows to be shown, a band
    /// is added with a price column, and fixed cost, minimum and maximum columns are added for the
    /// selected site only. Band captions come from the first row's overlay, so with no rows the
    /// grid has only the label columns.
    /// </summary>
    private void SetIngredientGridContext(List<int> siteIds)
    {
        SitePriceOverlayMaterialRow<ListIngredient>? firstItem = IngredientRows.FirstOrDefault();
        NorrorelGridContext<SitePriceOverlayMaterialRow<ListIngredient>> gridContext = new();
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Material.Code);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Material.DescriptionText);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Material.ExtendedDescriptionText).WithIsVisible(false);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Material.Folder.DisplayValue);
        gridContext.AddFieldLabel(BestmixToken.Field_Unit, x => x.DisplayUnit);

        // All label columns added so far are moved into one fixed band with no caption. This band
        // must exist before the site bands so that it comes first.
        NorrorelGridBand emptyBand = new NorrorelGridBand(NorrorelTranslateToken.Empty).WithIsFixed();
        gridContext.GridFields.ForEach(x => x.Band = emptyBand);
        gridContext.GridBands.Add(emptyBand);

        if (firstItem != null)
        {
            foreach (int siteId in siteIds)
            {
                if (_overlayPricesHelper.CanShowOverlay(siteId, Entity.Id))
                {
                    // Every lambda below captures this id, so each column keeps reading the
                    // overlay of its own site.
                    int escapeSiteId = siteId;
                    // The general band uses the Field_General token as its setting name. Other
                    // sites use price list id and site id, for example list 12 and site 5 give
                    // "12_5". Each band and its columns therefore keep separate user settings.
                    string bandUserSettingName = siteId == GeneralSiteId ? BestmixToken.Field_General : $"{Entity.Id}_{escapeSiteId}";
                    // The indexer expects every row to carry an overlay for each site id returned
                    // by the loader.
                    SitePriceOverlayValue overlay = firstItem.OverlaysBySiteId[escapeSiteId];
                    string caption = siteId == GeneralSiteId ? BestmixToken.Field_General.TokenTranslatedValue : $"{overlay.Site.Code} - {overlay.Site.DescriptionOrNoDescription}";
                    NorrorelGridBand band = new NorrorelGridBand(NorrorelTranslateToken.FromText(caption)).WithHasDynamicUserSetting(bandUserSettingName);
                    gridContext.GridBands.Add(band);

                    // True when at least one row has an editable overlay for this site. The fixed
                    // cost, minimum and maximum columns pass true in this same argument
                    // unconditionally.
                    bool hasItemWithoutPriceInheritance = IngredientRows.FirstOrDefault(x => !x.OverlaysBySiteId[escapeSiteId].IsReadonly) != null;

                    // The readonly state is evaluated per cell from the overlay. The decorator
                    // styles a cell from its overlay and refers to InheritedFromSiteId, the site
                    // the value is inherited from.
                    NorrorelGridField priceField = gridContext.AddFieldNumeric(BestmixToken.Field_Price, x => x.OverlaysBySiteId[escapeSiteId].VisualValue, hasItemWithoutPriceInheritance, _priceValuesDecimals)
                        .WithDynamicIsReadonly<SitePriceOverlayMaterialRow<ListIngredient>>(x => x.OverlaysBySiteId[escapeSiteId].IsReadonly)
                        .WithDecorator<SitePriceOverlayMaterialRow<ListIngredient>>(x => _overlayPricesHelper.ValueDecorating(x.CurrentRow.OverlaysBySiteId[escapeSiteId]),
                            x => x.OverlaysBySiteId[escapeSiteId].InheritedFromSiteId)
                        .WithIsSortable(false)
                        .WithHasDynamicUserSetting(bandUserSettingName, BestmixToken.Field_Price);
                    // The general column gets no replace action. For any other site,
                    // ReplacePriceValue writes into the selected site's overlay, using this
                    // column's values as the input.
                    if (siteId != GeneralSiteId)
                    {
                        priceField.OnColumnReplaceValues = x => ReplacePriceValue<ListIngredient>(x, escapeSiteId, caption);
                    }
                    // Only the selected site's price cells pass edits to the helper. Cells of
                    // other sites have no edit handler.
                    if (siteId == SelectedSite.Id)
                    {
                        priceField.OnGridCellUserEdited = x => _overlayPricesHelper.ValueEdited<ListIngredient>(x, escapeSiteId);
                    }
                    priceField.Band = band;

                    if (siteId == SelectedSite.Id)
                    {
                        // Fixed costs are shown only when the application setting enables them,
                        // and only in the selected site's band.
                        if (this.ApplicationSettings.UseFixedCosts)
                        {
                            NorrorelGridField fixedCostField = gridContext.AddFieldNumeric(BestmixToken.Field_FixedCost, x => x.OverlaysBySiteId[escapeSiteId].VisualFixedCostValue, true, _priceValuesDecimals)
                                .WithDynamicIsReadonly<SitePriceOverlayMaterialRow<ListIngredient>>(x => x.OverlaysBySiteId[escapeSiteId].IsReadonly)
                                .WithIsSortable(false)
                                .WithHasDynamicUserSetting(bandUserSettingName, BestmixToken.Field_FixedCost);
                            fixedCostField.OnColumnReplaceValues = x => _overlayPricesHelper.ReplaceFixedCostValue(x, escapeSiteId, caption);
                            fixedCostField.OnGridCellUserEdited = x => _overlayPricesHelper.FixedCostValueEdited(x, escapeSiteId);
                            fixedCostField.Band = band;
                        }

                        // Minimum and maximum consumption columns appear only when the multiblend
                        // option was passed in. They use the consumption decimals instead of the
                        // price decimals.
                        if (this._hasRequiredMultiblendOption)
                        {
                            NorrorelTranslateToken minimumToken = _unitDescription.IsNotNullOrEmpty() ? BestmixToken.Field_Minimum_Unit.WithParams(_unitDescription) : NorrorelTranslateToken.Minimum;
                            gridContext.AddFieldNumeric(minimumToken, x => x.OverlaysBySiteId[escapeSiteId].VisualMinimumValue, true, _consumptionDecimals)
                                .WithDynamicIsReadonly<SitePriceOverlayMaterialRow<ListIngredient>>(x => x.OverlaysBySiteId[escapeSiteId].IsReadonly)
                                .WithIsSortable(false)
                                .WithHasDynamicUserSetting(bandUserSettingName, NorrorelTranslateToken.Minimum)
                                .WithBand(band);

                            NorrorelTranslateToken maximumToken = _unitDescription.IsNotNullOrEmpty() ? BestmixToken.Field_Maximum_Unit.WithParams(_unitDescription) : NorrorelTranslateToken.Maximum;
                            gridContext.AddFieldNumeric(maximumToken, x => x.OverlaysBySiteId[escapeSiteId].VisualMaximumValue, true, _consumptionDecimals)
                                .WithDynamicIsReadonly<SitePriceOverlayMaterialRow<ListIngredient>>(x => x.OverlaysBySiteId[escapeSiteId].IsReadonly)
                                .WithIsSortable(false)
                                .WithHasDynamicUserSetting(bandUserSettingName, NorrorelTranslateToken.Maximum)
                                .WithBand(band);
                        }
                    }
                }
            }
        }

        // Items and the fixed filter are given as delegates, so the grid reads the current
        // IngredientRows and filter whenever it asks for them.
        gridContext.ShowAutoFilterRow = true;
        gridContext.DynamicItems = () => IngredientRows;
        gridContext.DynamicFixedFilter = () => IngredientPricesFilter;
        gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.MaterialPriceListOverlay_SingleSite_IngredientPricesGrid);

        IngredientGridContext = gridContext;
    }

    /// <summary>
    /// Builds the recipe grid the same way as the ingredient grid, with site, version and status
    /// label columns added. Site bands carry only a price column, with no fixed cost, minimum or
    /// maximum columns.
    /// </summary>
    private void SetRecipeGridContext(List<int> siteIds)
    {
        SitePriceOverlayMaterialRow<ListRecipe>? firstItem = RecipeRows.FirstOrDefault();
        NorrorelGridContext<SitePriceOverlayMaterialRow<ListRecipe>> gridContext = new();
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Material.Code);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Material.DescriptionText);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Material.ExtendedDescriptionText).WithIsVisible(false);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Material.Folder.DisplayValue);

        gridContext.AddFieldLabel(BestmixToken.Field_Site, x => x.Material.Site.DescriptionText);

        // Version, version information and the default checkbox appear only when recipe versions
        // are enabled. Status appears only when statuses are enabled.
        if (this.ApplicationSettings.UseRecipeVersions)
        {
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Version, x => x.Material.Version);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_VersionInformation, x => x.Material.VersionInformation);
        }

        if (this.ApplicationSettings.UseStatuses)
        {
            gridContext.AddFieldLabel(BestmixToken.Field_Status, x => x.Material.Status.DescriptionOrNoDescription);
        }
        if (this.ApplicationSettings.UseRecipeVersions)
        {
            gridContext.AddFieldCheckBox(BestmixToken.Field_Default, x => x.Material.ActiveVersion, false);
        }

        gridContext.AddFieldLabel(BestmixToken.Field_Unit, x => x.DisplayUnit);

        NorrorelGridBand emptyBand = new NorrorelGridBand(NorrorelTranslateToken.Empty).WithIsFixed();
        gridContext.GridFields.ForEach(x => x.Band = emptyBand);
        gridContext.GridBands.Add(emptyBand);

        // With no recipe rows there is no overlay to take captions from, so no site bands are
        // added.
        if (firstItem != null)
        {
            foreach (int siteId in siteIds)
            {
                if (_overlayPricesHelper.CanShowOverlay(siteId, Entity.Id))
                {
                    int escapeSiteId = siteId;
                    string bandUserSettingName = siteId == GeneralSiteId ? BestmixToken.Field_General : $"{Entity.Id}_{escapeSiteId}";
                    SitePriceOverlayValue overlay = firstItem.OverlaysBySiteId[escapeSiteId];
                    string caption = siteId == GeneralSiteId ? BestmixToken.Field_General.TokenTranslatedValue : $"{overlay.Site.Code} - {overlay.Site.DescriptionOrNoDescription}";
                    NorrorelGridBand band = new NorrorelGridBand(NorrorelTranslateToken.FromText(caption)).WithHasDynamicUserSetting(bandUserSettingName);
                    gridContext.GridBands.Add(band);

                    bool hasItemWithoutPriceInheritance = RecipeRows.FirstOrDefault(x => !x.OverlaysBySiteId[escapeSiteId].IsReadonly) != null;

                    NorrorelGridField priceField = gridContext.AddFieldNumeric(BestmixToken.Field_Price, x => x.OverlaysBySiteId[escapeSiteId].VisualValue, hasItemWithoutPriceInheritance, _priceValuesDecimals)
                        .WithDynamicIsReadonly<SitePriceOverlayMaterialRow<ListRecipe>>(x => x.OverlaysBySiteId[escapeSiteId].IsReadonly)
                        .WithDecorator<SitePriceOverlayMaterialRow<ListRecipe>>(x => _overlayPricesHelper.ValueDecorating(x.CurrentRow.OverlaysBySiteId[escapeSiteId]),
                            x => x.OverlaysBySiteId[escapeSiteId].InheritedFromSiteId)
                        .WithIsSortable(false)
                        .WithHasDynamicUserSetting(bandUserSettingName, BestmixToken.Field_Price);
                    if (siteId != GeneralSiteId)
                    {
                        priceField.OnColumnReplaceValues = x => ReplacePriceValue<ListRecipe>(x, escapeSiteId, caption);
                    }
                    if (siteId == SelectedSite.Id)
                    {
                        priceField.OnGridCellUserEdited = x => _overlayPricesHelper.ValueEdited<ListRecipe>(x, escapeSiteId);
                    }
                    priceField.Band = band;
                }
            }
        }

        gridContext.ShowAutoFilterRow = true;
        gridContext.DynamicItems = () => RecipeRows;
        gridContext.DynamicFixedFilter = () => RecipePricesFilter;
        gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.MaterialPriceListOverlay_SingleSite_RecipePricesGrid);

        RecipeGridContext = gridContext;
    }

    /// <summary>
    /// Builds the product grid like the recipe grid, except that version, version information and
    /// the Active checkbox are always shown. Only status depends on a setting.
    /// </summary>
    private void SetProductGridContext(List<int> siteIds)
    {
        NorrorelGridContext<SitePriceOverlayMaterialRow<ListProduct>> gridContext = new();
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Material.Code);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Material.DescriptionText);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Material.ExtendedDescriptionText).WithIsVisible(false);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Material.Folder.DisplayValue);

        gridContext.AddFieldLabel(BestmixToken.Field_Site, x => x.Material.Site.DescriptionText);

        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Version, x => x.Material.Version);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_VersionInformation, x => x.Material.VersionInformation);

        if (this.ApplicationSettings.UseStatuses)
        {
            gridContext.AddFieldLabel(BestmixToken.Field_Status, x => x.Material.Status.DescriptionOrNoDescription);
        }
        gridContext.AddFieldCheckBox(BestmixToken.Field_Active, x => x.Material.ActiveVersion, false);

        gridContext.AddFieldLabel(BestmixToken.Field_Unit, x => x.DisplayUnit);

        NorrorelGridBand emptyBand = new NorrorelGridBand(NorrorelTranslateToken.Empty).WithIsFixed();
        gridContext.GridFields.ForEach(x => x.Band = emptyBand);
        gridContext.GridBands.Add(emptyBand);

        // The first row is read after the label columns are built. As in the other grids, it is
        // needed only to caption the site bands.
        SitePriceOverlayMaterialRow<ListProduct>? firstItem = ProductRows.FirstOrDefault();
        if (firstItem != null)
        {
            foreach (int siteId in siteIds)
            {
                if (_overlayPricesHelper.CanShowOverlay(siteId, Entity.Id))
                {
                    int escapeSiteId = siteId;
                    string bandUserSettingName = siteId == GeneralSiteId ? BestmixToken.Field_General : $"{Entity.Id}_{escapeSiteId}";
                    SitePriceOverlayValue overlay = firstItem.OverlaysBySiteId[escapeSiteId];
                    string caption = siteId == GeneralSiteId ? BestmixToken.Field_General.TokenTranslatedValue : $"{overlay.Site.Code} - {overlay.Site.DescriptionOrNoDescription}";
                    NorrorelGridBand band = new NorrorelGridBand(NorrorelTranslateToken.FromText(caption)).WithHasDynamicUserSetting(bandUserSettingName);
                    gridContext.GridBands.Add(band);

                    bool hasItemWithoutPriceInheritance = ProductRows.FirstOrDefault(x => !x.OverlaysBySiteId[escapeSiteId].IsReadonly) != null;

                    NorrorelGridField priceField = gridContext.AddFieldNumeric(BestmixToken.Field_Price, x => x.OverlaysBySiteId[escapeSiteId].VisualValue, hasItemWithoutPriceInheritance, _priceValuesDecimals)
                        .WithDynamicIsReadonly<SitePriceOverlayMaterialRow<ListProduct>>(x => x.OverlaysBySiteId[escapeSiteId].IsReadonly)
                        .WithDecorator<SitePriceOverlayMaterialRow<ListProduct>>(x => _overlayPricesHelper.ValueDecorating(x.CurrentRow.OverlaysBySiteId[escapeSiteId]),
                            x => x.OverlaysBySiteId[escapeSiteId].InheritedFromSiteId)
                        .WithIsSortable(false)
                        .WithHasDynamicUserSetting(bandUserSettingName, BestmixToken.Field_Price);
                    if (siteId != GeneralSiteId)
                    {
                        priceField.OnColumnReplaceValues = x => ReplacePriceValue<ListProduct>(x, escapeSiteId, caption);
                    }
                    if (siteId == SelectedSite.Id)
                    {
                        priceField.OnGridCellUserEdited = x => _overlayPricesHelper.ValueEdited<ListProduct>(x, escapeSiteId);
                    }
                    priceField.Band = band;
                }
            }
        }

        gridContext.ShowAutoFilterRow = true;
        gridContext.DynamicItems = () => ProductRows;
        gridContext.DynamicFixedFilter = () => ProductPricesFilter;
        gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.MaterialPriceListOverlay_SingleSite_ProductPricesGrid);

        ProductGridContext = gridContext;
    }

    /// <summary>
    /// Does nothing for a null or empty selection; otherwise it opens a numeric replace dialog.
    /// When the column's site is the selected site, its own overlay values are replaced. For
    /// another site, the selected site's overlay is changed, using that column's current visual
    /// value as the source. For example, replacing from site 5's column while site 3 is selected
    /// writes site 5's values into site 3.
    /// </summary>
    private async Task ReplacePriceValue<TListObject>(IList rows, int siteId, string caption) where TListObject : class, IListObject
    {
        if (rows != null && rows.Count > 0)
        {
            ReplaceNumericalDialogViewModel replaceDialogViewModel = new ReplaceNumericalDialogViewModel(
                BestmixToken.UiLabel_ReplacePriceValue.WithParams(caption),
                inputType: ReplaceInputType.WithNumericalValuesOnlyRoundableValue,
                replaceMethod: inputFields =>
        {
            // Each affected row re-applies inheritance across all of its site overlays and raises
            // a change notification, so derived site values and the cells refresh.
            if (siteId == SelectedSite.Id)
            {
                // The rows are copied into a list before any overlay is changed.
                foreach ((SitePriceOverlayMaterialRow<TListObject> overlayRow, SitePriceOverlayValue overlay) in rows.Cast<SitePriceOverlayMaterialRow<TListObject>>().Select(x => (x, x.OverlaysBySiteId[siteId])).ToList())
                {
                    overlay.ReplacePriceValue(inputFields.SelectedReplaceOptionName, inputFields.NumericDoubleInput, inputFields.NumericDoubleOldValue);
                    _overlayPricesHelper.ApplyOverlayInheritance(overlayRow.OverlaysBySiteId);
                    overlayRow.NotifyOfPropertyChange(nameof(SitePriceOverlayMaterialRow<TListObject>.OverlaysBySiteId));
                }
            }
            else
            {
                // The tuple pairs each row with the selected site's overlay, not with the overlay
                // of the column's site.
                foreach ((SitePriceOverlayMaterialRow<TListObject> overlayRow, SitePriceOverlayValue overlay) in rows.Cast<SitePriceOverlayMaterialRow<TListObject>>().Select(x => (row: x, overlay: x.OverlaysBySiteId[SelectedSite.Id])).ToList())
                {
                    // The value shown in the chosen column, which may itself be inherited, is the
                    // input for the selected site.
                    double? inheritedValue = overlayRow.OverlaysBySiteId[siteId].VisualValue;
                    overlay.ReplacePriceValue(inheritedValue, inputFields.SelectedReplaceOptionName, inputFields.NumericDoubleInput, inputFields.NumericDoubleOldValue);
                    _overlayPricesHelper.ApplyOverlayInheritance(overlayRow.OverlaysBySiteId);
                    overlayRow.NotifyOfPropertyChange(nameof(SitePriceOverlayMaterialRow<TListObject>.OverlaysBySiteId));
                }
            }

            return Task.CompletedTask;
        });

            await DialogProvider.ShowDialog(replaceDialogViewModel);
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Sites are narrowed twice: first to those with read permission, then by the security filter
    /// on the overlay's SiteId property. The default selection is the site stored in the working
    /// data set if it is a real site and still in the list. Otherwise it is the first site that is
    /// not a sentinel. SelectedSite becomes null when no such site exists.
    /// </summary>
    private async Task LoadPossibleSites()
    {
        List<ListSite> sites = (await ApiClient.GetListObjects<ListSite>()).Where(x => x.HasReadPermission).ToList();

        sites = Permissions.FilterForGivenDomainTypeSecurityProperty(sites, BestmixDomainType.MaterialPriceListSiteOverlay, nameof(MaterialPriceListSiteOverlay.SiteId))!;

        CachedListSites = sites;

        SelectedSite = this._workingDataSet.SiteId is not (GeneralSiteId or MatrixSiteId)
            ? (CachedListSites.FirstOrDefault(s => s.Id == this._workingDataSet.SiteId) ?? CachedListSites.FirstOrDefault(x => x.Id != GeneralSiteId && x.Id != MatrixSiteId))!
            : CachedListSites.FirstOrDefault(x => x.Id != GeneralSiteId && x.Id != MatrixSiteId)!;
    }

    /// <summary>
    /// The lookup is bound to SelectedSite, lists the cached sites, excludes the general sentinel
    /// through a filter, and calls SelectedSiteChanged when the user picks a site.
    /// </summary>
    private async Task CreateAndSetSiteSelectionFormContext()
    {
        NorrorelFormContext2<ManageSingleSiteOverlayMaterialPricesViewModel> formContext = await CommonFormContexts.CreateFormContextForLookupWithSelect<
            ManageSingleSiteOverlayMaterialPricesViewModel,
            ListSite>(
            this,
            BestmixDomainType.Site.TranslateToken,
            x => x.SelectedSite,
            false,
            false,
            SelectedSiteChanged,
            new NorrorelFilter<ListSite>(x => x.Id, NorrorelFilterOperator.NotEqual, GeneralSiteId),
            false,
            true,
            DisplayWidth.Normal,
            null,
            CachedListSites);

        formContext.ShowLabels = true;
        SelectSiteFormContext = formContext;
    }

    /// <summary>
    /// Pending changes are handled before switching site. Yes saves them. No resets the ingredient
    /// rows' current price and fixed cost values to their originals. Cancel restores the old
    /// selection and stops. The new site is then applied, the three filter queries are re-run and
    /// the rows reloaded.
    /// </summary>
    private async Task SelectedSiteChanged(IEnumerable<ListSite> arg)
    {
        if (await HasPendingChanges())
        {
            bool? shouldSavePendingChanges = DialogProvider.ShowMessageBox(this, NorrorelTranslateToken.MsgBox_SavePendingChanges_Default, NorrorelTranslateToken.MsgBox_SavePendingChangesTitle, MsgBoxButton.YesNoCancel, MsgBoxImage.Question);
            if (shouldSavePendingChanges == true)
            {
                await SaveChanges();
            }
            else if (shouldSavePendingChanges == false)
            {
                foreach (SitePriceOverlayMaterialRow<ListIngredient> overlayRow in IngredientRows)
                {
                    foreach (SitePriceOverlayValue overlay in overlayRow.OverlaysBySiteId.Values)
                    {
                        overlay.CurrentPersistedValue = overlay.OriginalPersistedValue;
                        overlay.CurrentFixedCostValue = overlay.OriginalFixedCostValue;
                    }
                }
            }
            else
            {
                // restore original selection
                ListSite oldSelectedSite = SelectedSite;
                // The setter ignores equal values, so it is first set to null and then back. Both
                // assignments raise notifications, which moves the bound lookup back to the old
                // site.
                SelectedSite = null;
                SelectedSite = oldSelectedSite;
                return;
            }
        }
        // An empty selection sets SelectedSite to null.
        SelectedSite = arg.FirstOrDefault();

        this.IngredientFilterControlViewModel.ExecuteQuery(false);
        this.RecipeFilterControlViewModel.ExecuteQuery(false);
        this.ProductFilterControlViewModel.ExecuteQuery(false);

        await LoadDataRows();
    }

    /// <summary>
    /// Loads the currency units and selects the one stored in the user setting. First throws if
    /// that id is not among the returned currencies, so the setting must name an existing currency.
    /// </summary>
    private async Task InitializeVisualCurrency()
    {
        IList<ListUnit> currencies = await ApiClient.GetListObjects<ListUnit>(new ApiFilter() { { "DomainSubTypeName", BestmixUnitType.CurrencyUnit.Name } });
        int visualCurrencyId = VisualCurrencyUserSetting;
        ListUnit visualCurrency = currencies.First(x => x.Id == visualCurrencyId);
        VisualCurrency = visualCurrency;

        CreateVisualCurrencyFormContext(currencies);
    }

    /// <summary>
    /// Builds a label-less currency lookup bound to VisualCurrency. The clear button is hidden and
    /// null input is not allowed, so a currency is always selected. Picking one calls
    /// OnVisualCurrencySelected.
    /// </summary>
    private void CreateVisualCurrencyFormContext(IEnumerable<ListUnit> currencies)
    {
        NorrorelFormContext2<ManageSingleSiteOverlayMaterialPricesViewModel> formContext = new(this);

        NorrorelGridContext<ListUnit> itemsSource = GridContextBuilder.CreateLookupEditContext(currencies, null);
        formContext.AddFieldLookupedit(NorrorelTranslateToken.Empty, x => x.VisualCurrency, itemsSource, DisplayWidth.Small, false, OnVisualCurrencySelected)
            .WithWatermarkToken(BestmixToken.Field_Currency)
            .WithHideClear()
            .WithAllowNullInput(false);

        formContext.ShowLabels = false;

        VisualCurrencyContext = formContext;
    }

    protected override void ResetOverlays()
    {
        // Only an explicit Yes resets. Closing the box or answering No leaves all rows unchanged.
        bool result = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_ResetMaterialOverlaysOfAllPriceOverlays, BestmixToken.UILabel_ResetOverlays, MsgBoxButton.YesNo, MsgBoxImage.Exclamation) == true;
        if (result)
        {
            using (WaitCursor.CreateWaitCursor())
            {
                // Each list is replaced by a new list instance that holds the same row objects,
                // now reset.
                IngredientRows = ResetOverlaysForMaterial(IngredientRows);
                RecipeRows = ResetOverlaysForMaterial(RecipeRows);
                ProductRows = ResetOverlaysForMaterial(ProductRows);
            }
        }
    }

    /// <summary>
    /// For each row, the overlays whose SiteId equals the selected site have their price and fixed
    /// cost replaced with null. Inheritance is then re-applied across the row's overlays, so the
    /// reset site can take values from the sites it inherits from. Other sites' overlays are not
    /// changed.
    /// </summary>
    private List<SitePriceOverlayMaterialRow<TListObject>> ResetOverlaysForMaterial<TListObject>(List<SitePriceOverlayMaterialRow<TListObject>> inputRows)
        where TListObject : class, IListObject
    {
        List<SitePriceOverlayMaterialRow<TListObject>> rows = inputRows.ToList();

        foreach (SitePriceOverlayMaterialRow<TListObject> rowCurrentlyInEdit in rows)
        {
            IEnumerable<SitePriceOverlayValue> allOverlayValuesForSite = rowCurrentlyInEdit.OverlaysBySiteId.Values.Where(o => o.SiteId == SelectedSite.Id);
            foreach (SitePriceOverlayValue overlayValue in allOverlayValuesForSite)
            {
                overlayValue.ReplacePriceValue(NorrorelReplaceDialogOption.ReplaceWith.Name, null, null);
                overlayValue.ReplaceFixedCostValue(NorrorelReplaceDialogOption.ReplaceWith.Name, null, null);
            }

            _overlayPricesHelper.ApplyOverlayInheritance(rowCurrentlyInEdit.OverlaysBySiteId);
        }

        return rows;
    }

    /// <summary>
    /// Returns an empty list when no site is selected; otherwise it returns a one-element list
    /// holding the selected site's id.
    /// </summary>
    protected override List<int> GetSelectedSitesIds() => SelectedSite == null!
        ? new List<int>()
        :
        [
            SelectedSite.Id
        ];
    #endregion
}
