/*
 * Loads the per-site price overlays of one material price list for ingredients, recipes and
 * products through an API function, and turns them into editable grid rows. Site values are
 * completed from a site hierarchy, and edits are written back. Both load methods build a minimal
 * site hierarchy and replace the shared calculator field with one built on it before calling
 * CreateMaterialRows. ApplyOverlayInheritance and ValueEdited therefore use whichever hierarchy
 * the last load set up. Edits go through each overlay value's replace methods. SaveChanges sends
 * only the overlays that report changes, then makes their current values the new baseline.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Dialog;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Helpers;
using Bestmix.Business.Helpers.IngredientPricelistOverlays;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.IngredientPricelistOverlays;
using Bestmix.Domain.Dtos.MaterialPriceLists;
using Bestmix.Domain.FunctionArguments.MaterialPriceList;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.Replace;
using Bestmix.Frontend.ViewModels.Dtos.PriceOverlay;
using System.Collections;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Helpers;

/// <summary>
/// One instance serves one price grid. Its converters are fixed at construction, while the overlay
/// calculator is rebuilt on every load call.
/// </summary>
public class MaterialPriceListSiteOverlayPricesHelper
{
    private readonly BestmixSharedBusinessServices _bestmixSharedBusinessServices;
    /// <summary>
    /// Not readonly because each load replaces it, so it always reflects the site hierarchy of the
    /// most recent load; before any load it is null.
    /// </summary>
    private SiteOverlayPricesCalculator _siteOverlayPricesCalculator;

    private readonly UnitConverterPrice _priceConverter;
    private readonly UnitConverterConsumption _consumptionConverter;
    /// <summary>
    /// Supplies the currency, price weight unit, unit system and consumption weight unit from the
    /// current context; CurrencyId and PriceWeightUnitId are read through .Value, so they must be
    /// set or construction throws.
    /// </summary>
    private readonly WorkingDataSet _workingDataSet;

    public MaterialPriceListSiteOverlayPricesHelper(BestmixSharedBusinessServices bestmixSharedBusinessServices)
    {
        _bestmixSharedBusinessServices = bestmixSharedBusinessServices;
        _workingDataSet = new WorkingDataSet(_bestmixSharedBusinessServices.Context);
        // The cached unit list is read once and shared by both converters.
        var listUnits = _bestmixSharedBusinessServices.ListObjectCache.Get<ListUnit>().ToList();

        _priceConverter = new UnitConverterPrice(listUnits, _workingDataSet.CurrencyId.Value, _workingDataSet.PriceWeightUnitId.Value);
        _consumptionConverter = new UnitConverterConsumption(_workingDataSet.UnitSystem, _workingDataSet.ConsumptionWeightUnitId, listUnits);
    }

    /// <summary>
    /// Prepares rows for several site columns at once: the given site ids are used as they are and
    /// no site is marked as chosen, so a cell's read-only state depends only on update permission.
    /// </summary>
    public async Task<SitePriceData> LoadDataRowsForMultipleSitePrices(
        List<int> siteIds,
        MaterialPriceList materialPriceList,
        int currencyId,
        List<ListIngredient> ingredients,
        List<ListRecipe> recipes,
        List<ListProduct> products)
    {
        var hierarchy = new Hierarchy<ListSite>(_bestmixSharedBusinessServices.ListObjectCache.Get<ListSite>());
        var minimalHierarchy = hierarchy.CreateMinimalHierarchy(siteIds);

        var argument = new GetMaterialPriceListSiteOverlayPricesDataArg()
        {
            MaterialPriceListIds = [materialPriceList.Id],
            SiteIds = siteIds
        };

        // The function is called with an empty MaterialPriceList as its domain object; the price
        // list and sites to load travel in the JSON argument.
        var result = await _bestmixSharedBusinessServices.ExecuteFunction(ApiFunction.GetMaterialPriceListSiteOverlayPricesData, new MaterialPriceList(), new FunctionArgument().WithJsonObject(argument));
        // Keys combine the material type name with the id, so an ingredient and a recipe that
        // share a numeric id stay apart; a duplicate key in the result would make ToDictionary
        // throw.
        var batchProcessingRowsByMaterialTypedId = result.Result.Json.FromJson<List<MaterialPriceListSiteOverlays>>().ToDictionary(x => NorrorelTypedId.Create(x.MaterialTypeName, x.MaterialId));

        // Only materials with CustomerId -1 that the user may read become rows; the same filter is
        // applied to recipes and products.
        var ingredientRows = ingredients.Where(i => i.CustomerId == -1 && i.HasReadPermission).ToList();
        var recipesRows = recipes.Where(i => i.CustomerId == -1 && i.HasReadPermission).ToList();
        var productRows = products.Where(i => i.CustomerId == -1 && i.HasReadPermission).ToList();

        _siteOverlayPricesCalculator = new SiteOverlayPricesCalculator(minimalHierarchy);

        // Both factors are the converted value of 1 in base units and are handed to every overlay
        // unchanged.
        var conversionFactor = CalculateConversionFactor(materialPriceList, currencyId);
        var consumptionFactor = _consumptionConverter.ConvertValueFromBaseToUnitSystem(1);

        var sitePrices = new SitePriceData
        {
            IngredientRows = CreateMaterialRows(ingredientRows, currencyId, conversionFactor, consumptionFactor, materialPriceList, batchProcessingRowsByMaterialTypedId, siteIds, null),
            RecipeRows = CreateMaterialRows(recipesRows, currencyId, conversionFactor, consumptionFactor, materialPriceList, batchProcessingRowsByMaterialTypedId, siteIds, null),
            ProductRows = CreateMaterialRows(productRows, currencyId, conversionFactor, consumptionFactor, materialPriceList, batchProcessingRowsByMaterialTypedId, siteIds, null),
            SiteIds = siteIds
        };

        return sitePrices;
    }

    /// <summary>
    /// Builds one row per material, fills its per-site overlays from the stored data and the site
    /// hierarchy, then sets unit factors and edit state on each overlay. chosenSite null means no
    /// single site is being edited.
    /// </summary>
    private List<SitePriceOverlayMaterialRow<TListObject>> CreateMaterialRows<TListObject>(
        IEnumerable<TListObject> materials,
        int currencyId,
        double? conversionFactor,
        double? consumptionFactor,
        MaterialPriceList materialPriceList,
        Dictionary<NorrorelTypedId, MaterialPriceListSiteOverlays> batchProcessingRowsByMaterialTypedId,
        List<int> siteIds,
        int? chosenSite)
        where TListObject : class, IListObject
    {
        var rows = new List<SitePriceOverlayMaterialRow<TListObject>>();

        foreach (var material in materials)
        {
            var row = new SitePriceOverlayMaterialRow<TListObject>
            {
                MaterialId = material.Id,
                Material = material,
                CurrencyId = currencyId,
                PriceWeightUnitId = _workingDataSet.PriceWeightUnitId.Value
            };

            // A material without stored overlays gets a fresh overlay container, so it still shows
            // up as a row.
            if (!batchProcessingRowsByMaterialTypedId.TryGetValue(NorrorelTypedId.Create(material.GetMappedDomainType().Name, material.Id), out var overlayRow))
                overlayRow = new MaterialPriceListSiteOverlays(materialPriceList.Id, material.Id, material.GetMappedDomainType().Name);

            // The Original and Current/Base values start out equal; the Original fields are the
            // baseline that SetOriginalValues moves forward after a save. Two stored overlays for
            // the same site would make ToDictionary throw.
            row.OverlaysBySiteId = overlayRow.Overlays.Select(x => new SitePriceOverlayValue()
                                                                {
                                                                    SiteId = x.SiteId,
                                                                    BaseValue = x.Value,
                                                                    FixedCostBaseValue = x.FixedCostValue,
                                                                    OriginalPersistedValue = x.Value,
                                                                    CurrentPersistedValue = x.Value,
                                                                    OriginalFixedCostValue = x.FixedCostValue,
                                                                    CurrentFixedCostValue = x.FixedCostValue,
                                                                    OriginalMinimumValue = x.Minimum,
                                                                    MinimumBaseValue = x.Minimum,
                                                                    OriginalMaximumValue = x.Maximum,
                                                                    MaximumBaseValue = x.Maximum
                                                                }).ToDictionary(x => x.SiteId);

            // With no site ids the calculator is skipped and only the stored overlays appear.
            if (siteIds.Count > 0)
            {
                // Missing overlays are added first, so inheritance has an entry for every site in
                // the hierarchy to fill in.
                _siteOverlayPricesCalculator.AddMissingOverlays(row.OverlaysBySiteId);
                _siteOverlayPricesCalculator.ApplyOverlayInheritance(row.OverlaysBySiteId);
            }

            foreach (var overlay in row.OverlaysBySiteId.Values)
            {
                overlay.ConversionFactor = conversionFactor;
                overlay.ConsumptionFactor = consumptionFactor;
                // Example: with chosenSite 5, the overlay for site 5 is the chosen one and stays
                // editable if permitted, while site 3 becomes read-only; with chosenSite null no
                // overlay is chosen and permission alone decides.
                overlay.HasChosenSite = chosenSite != null && overlay.SiteId == chosenSite.Value;
                overlay.IsReadonly = (chosenSite != null && !overlay.HasChosenSite) || !HasUpdatePermissionForSiteOverlay(overlay.SiteId, materialPriceList.Id);
            }

            rows.Add(row);
        }
        return rows;
    }

    /// <summary>
    /// Single-site variant: the site ids come from the minimal hierarchy built around siteId, not
    /// from the caller, and siteId is passed on as the chosen site, so only its column can be
    /// edited.
    /// </summary>
    public async Task<SitePriceData> LoadDataRowsForSingleSitePrices(
        int siteId,
        MaterialPriceList materialPriceList,
        int currencyId,
        List<ListIngredient> ingredients,
        List<ListRecipe> recipes,
        List<ListProduct> products)
    {
        var hierarchy = new Hierarchy<ListSite>(_bestmixSharedBusinessServices.ListObjectCache.Get<ListSite>());
        var minimalHierarchy = hierarchy.CreateMinimalHierarchy([siteId]);
        var siteIds = minimalHierarchy.Entities.Select(s => s.Id).ToList();
        var argument = new GetMaterialPriceListSiteOverlayPricesDataArg()
        {
            MaterialPriceListIds = [materialPriceList.Id],
            SiteIds = siteIds
        };

        // Unlike the multi-site call, the argument object is passed directly rather than wrapped
        // in a FunctionArgument.
        var result = await _bestmixSharedBusinessServices.ExecuteFunction(ApiFunction.GetMaterialPriceListSiteOverlayPricesData, new MaterialPriceList(), argument);
        var batchProcessingRowsByMaterialTypedId = result.Result.Json.FromJson<List<MaterialPriceListSiteOverlays>>().ToDictionary(x => NorrorelTypedId.Create(x.MaterialTypeName, x.MaterialId));

        var ingredientRows = ingredients.Where(x => x.CustomerId == -1 && x.HasReadPermission).ToList();
        var recipesRows = recipes.Where(x => x.CustomerId == -1 && x.HasReadPermission).ToList();
        var productRows = products.Where(x => x.CustomerId == -1 && x.HasReadPermission).ToList();

        _siteOverlayPricesCalculator = new SiteOverlayPricesCalculator(minimalHierarchy);

        var conversionFactor = CalculateConversionFactor(materialPriceList, currencyId);
        var consumptionFactor = _consumptionConverter.ConvertValueFromBaseToUnitSystem(1);
        var sitePrices = new SitePriceData
                         {
                             IngredientRows = CreateMaterialRows(ingredientRows, currencyId, conversionFactor, consumptionFactor, materialPriceList, batchProcessingRowsByMaterialTypedId, siteIds, siteId),
                             RecipeRows = CreateMaterialRows(recipesRows, currencyId, conversionFactor, consumptionFactor, materialPriceList, batchProcessingRowsByMaterialTypedId, siteIds, siteId),
                             ProductRows = CreateMaterialRows(productRows, currencyId, conversionFactor, consumptionFactor, materialPriceList, batchProcessingRowsByMaterialTypedId, siteIds, siteId),

                             SiteIds = siteIds
                         };

        return sitePrices;
    }

    /// <summary>
    /// Checks update permission against a transient overlay entity for the given site and list,
    /// with CustomerId -1, the same customer filter used for rows.
    /// </summary>
    public bool HasUpdatePermissionForSiteOverlay(int siteId, int materialPriceListId)
    {
        return _bestmixSharedBusinessServices.Context.Permissions.HasDataPermission(new MaterialPriceListSiteOverlay { MaterialPriceListId = materialPriceListId, SiteId = siteId, CustomerId = -1 }, Norrorel.Framework.Enums.EntityPermission.Update);
    }
    /// <summary>
    /// Both the site's read permission and read data permission on the overlay entity are required;
    /// failing either hides the overlay.
    /// </summary>
    public bool CanShowOverlay(int siteId, int materialPriceListId)
    {
        var materialPriceListSiteOverlay = new MaterialPriceListSiteOverlay { MaterialPriceListId = materialPriceListId, SiteId = siteId, CustomerId = -1 };
        return materialPriceListSiteOverlay.Site.HasReadPermission && _bestmixSharedBusinessServices.Context.Permissions.HasDataPermission(materialPriceListSiteOverlay, Norrorel.Framework.Enums.EntityPermission.Read);
    }

    /// <summary>
    /// Converts a base value of 1 for this price list and currency, which yields the factor
    /// assigned to each overlay.
    /// </summary>
    public double? CalculateConversionFactor(MaterialPriceList materialPriceList, int? currencyId)
    {
        return _priceConverter.ConvertValueFromBaseToUnitSystem(1, materialPriceList, currencyId);
    }

    /// <summary>
    /// Uses the calculator from the last load, so a load method must have run first.
    /// </summary>
    public void ApplyOverlayInheritance(Dictionary<int, SitePriceOverlayValue> overlaysBySiteId)
    {
        _siteOverlayPricesCalculator.ApplyOverlayInheritance(overlaysBySiteId);
    }

    /// <summary>
    /// Colors a value cell by where its value comes from. Site -1 never gets a color. A value the
    /// site holds itself (InheritedFromSiteId null) is yellow. A value inherited from a real site
    /// is dark orange. A value inherited from site -1 keeps the default. The two conditions cannot
    /// both hold, because the second needs a non-null InheritedFromSiteId.
    /// </summary>
    public NorrorelGridCellDecoration ValueDecorating(SitePriceOverlayValue overlay)
    {
        var gridCellDecoration = new NorrorelGridCellDecoration();
        if (overlay.SiteId == -1)
            return gridCellDecoration;

        if (overlay.BaseValue != null && overlay.InheritedFromSiteId == null)
        {
            gridCellDecoration.BackgroundColor = BestmixColor.GridCellColorYellow;
        }

        if (overlay.BaseValue != null && overlay.InheritedFromSiteId != -1 && overlay.InheritedFromSiteId != null)
        {
            gridCellDecoration.BackgroundColor = BestmixColor.GridCellColorDarkOrange;
        }

        return gridCellDecoration;
    }

    /// <summary>
    /// Treats the edited row as an ingredient row, so fixed-cost editing is only valid in the
    /// ingredient grid; any other row type fails the cast. The typed cell value replaces the fixed
    /// cost, and a non-double value becomes null.
    /// </summary>
    public Task FixedCostValueEdited(RowCellValue rowCellValue, int siteId)
    {
        ((SitePriceOverlayMaterialRow<ListIngredient>)rowCellValue.CurrentRow).OverlaysBySiteId[siteId]
                                                                              .ReplaceFixedCostValue(NorrorelReplaceDialogOption.ReplaceWith.Name, rowCellValue.CellValue as double?);
        return Task.CompletedTask;
    }
    /// <summary>
    /// Opens a numeric replace dialog for the selected rows; with a null or empty selection nothing
    /// is shown.
    /// </summary>
    public async Task ReplaceFixedCostValue(IList rows, int siteId, string caption)
    {
        if (rows != null && rows.Count > 0)
        {
            var replaceNumericalDialogViewModel = new ReplaceNumericalDialogViewModel(BestmixToken.UiLabel_ReplaceFixedCostValue.WithParams(caption), ReplaceInputType.NumericDouble,
                                                                                      inputFields =>
                                                                                      {
                                                                                          // Applies the option, new value and old value chosen
                                                                                          // in the dialog to the overlay for siteId in each
                                                                                          // selected row; rows are again expected to be
                                                                                          // ingredient rows.
                                                                                          foreach (var row in rows.Cast<SitePriceOverlayMaterialRow<ListIngredient>>().Select(x => x).ToList())
                                                                                          {
                                                                                              row.OverlaysBySiteId[siteId]
                                                                                                 .ReplaceFixedCostValue(inputFields.SelectedReplaceOptionName, inputFields.NumericDoubleInput, inputFields.NumericDoubleOldValue);
                                                                                          }

                                                                                          return Task.CompletedTask;
                                                                                      });

            await ViewModelBase.ApplicationServices.DialogProvider.ShowDialog(replaceNumericalDialogViewModel, null);
        }
    }
    /// <summary>
    /// Replaces the edited site's price with the cell value, a non-double becoming null, and then
    /// reapplies inheritance so sites that inherit from this one show the new value.
    /// </summary>
    public Task ValueEdited<TListObject>(RowCellValue rowCellValue, int siteId)
        where TListObject : class, IListObject
    {
        var row = (SitePriceOverlayMaterialRow<TListObject>)rowCellValue.CurrentRow;
        row.OverlaysBySiteId[siteId].ReplacePriceValue(NorrorelReplaceDialogOption.ReplaceWith.Name, rowCellValue.CellValue as double?);
        ApplyOverlayInheritance(row.OverlaysBySiteId);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Collects changed overlays from all three row lists, sends them in one save call, and only
    /// then resets the baselines. If the save throws, the baselines are not reset and the rows
    /// still report their changes.
    /// </summary>
    public async Task SaveChanges(SitePriceData priceData, int materialPriceListId)
    {
        var argument = new SaveMaterialPriceListSiteOverlayPricesDataArg
                       {
                           ChangedMaterials = []
                       };

        AddChangedMaterials(argument, priceData.IngredientRows, materialPriceListId);
        AddChangedMaterials(argument, priceData.RecipeRows, materialPriceListId);
        AddChangedMaterials(argument, priceData.ProductRows, materialPriceListId);
        await _bestmixSharedBusinessServices.ExecuteFunction(ApiFunction.SaveMaterialPriceListSiteOverlayPricesData, new MaterialPriceList(), argument);

        SetOriginalValues(priceData.IngredientRows);
        SetOriginalValues(priceData.RecipeRows);
        SetOriginalValues(priceData.ProductRows);
    }

    /// <summary>
    /// Adds one entry per changed row, containing only that row's changed overlays with their base
    /// price, fixed cost, minimum and maximum.
    /// </summary>
    private static void AddChangedMaterials<TListObject>(SaveMaterialPriceListSiteOverlayPricesDataArg arg, List<SitePriceOverlayMaterialRow<TListObject>> rows, int materialPriceListId)
        where TListObject : class, IListObject
    {
        foreach (var changedRow in rows.Where(x => x.HasChanges))
        {
            var materialPriceListSiteOverlays = new MaterialPriceListSiteOverlays
                                                {
                                                    MaterialId = changedRow.MaterialId,
                                                    MaterialTypeName = changedRow.Material.GetMappedDomainType().Name,
                                                    MaterialPriceListId = materialPriceListId
                                                };

            foreach (var changedOverlay in changedRow.OverlaysBySiteId.Values.Where(x => x.HasChanges))
            {
                materialPriceListSiteOverlays.Overlays.Add(new SitePriceOverlay(changedOverlay.SiteId, changedOverlay.BaseValue, changedOverlay.FixedCostBaseValue, changedOverlay.MinimumBaseValue, changedOverlay.MaximumBaseValue));
            }

            arg.ChangedMaterials.Add(materialPriceListSiteOverlays);
        }
    }

    /// <summary>
    /// After a save, the current values become the originals, so change tracking starts fresh;
    /// minimum and maximum take their base values because they have no separate current copy.
    /// </summary>
    private static void SetOriginalValues<TListObject>(List<SitePriceOverlayMaterialRow<TListObject>> rows)
        where TListObject : class, IListObject
    {
        foreach (var overlay in rows.SelectMany(row => row.OverlaysBySiteId.Values))
        {
            overlay.OriginalPersistedValue = overlay.CurrentPersistedValue;
            overlay.OriginalFixedCostValue = overlay.CurrentFixedCostValue;
            overlay.OriginalMinimumValue = overlay.MinimumBaseValue;
            overlay.OriginalMaximumValue = overlay.MaximumBaseValue;
        }
    }
}
