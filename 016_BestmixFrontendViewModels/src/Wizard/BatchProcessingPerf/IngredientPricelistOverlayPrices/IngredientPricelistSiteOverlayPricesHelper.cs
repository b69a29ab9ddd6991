/*
 * Loads, shows, edits and saves the per-site price overlays of one ingredient price list for a
 * grid. Both load methods fetch persisted overlays through an API function and build one row per
 * readable ingredient whose CustomerId is -1. They then fill in and inherit site values through a
 * SiteOverlayPricesCalculator built over a minimal site hierarchy, and attach display factors and
 * read-only flags. The calculator is kept in a field that ApplyOverlayInheritance and ValueEdited
 * reuse, so a load method must run before either of them. Edit handlers change the row's overlay
 * values in place, and SaveChanges sends the changed ones back and then resets every Original*
 * value to the current one.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Dialog;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Business.Helpers.IngredientPricelistOverlays;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.IngredientPricelistOverlays;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Common.Replace;
using Bestmix.Frontend.ViewModels.Dtos.PriceOverlay;
using Newtonsoft.Json;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.IngredientPricelistOverlayPrices;

/// <summary>
/// Holds no grid state of its own: callers pass the rows in and get them back, and only the
/// calculator from the latest load is remembered.
/// </summary>
public class IngredientPricelistSiteOverlayPricesHelper
{
    /// <summary>
    /// Supplies the context, the list-object cache and the API function execution used by every
    /// method here.
    /// </summary>
    private readonly BestmixSharedBusinessServices _bestmixSharedBusinessServices;
    /// <summary>
    /// Not readonly and not set in the constructor: it stays null until a load method runs, and
    /// each load replaces it.
    /// </summary>
    private SiteOverlayPricesCalculator _siteOverlayPricesCalculator;
    private readonly UnitConverterPrice _priceConverter;
    private readonly UnitConverterConsumption _consumptionConverter;
    private readonly WorkingDataSet _workingDataSet;

    public IngredientPricelistSiteOverlayPricesHelper(BestmixSharedBusinessServices bestmixSharedBusinessServices)
    {
        _bestmixSharedBusinessServices = bestmixSharedBusinessServices;
        // Currency, price weight unit, unit system and consumption unit for the converters and
        // rows all come from this working data set.
        _workingDataSet = new WorkingDataSet(_bestmixSharedBusinessServices.Context);
        var units = _bestmixSharedBusinessServices.ListObjectCache.Get<ListUnit>().ToList();
        // The `!.Value` calls throw if the working data set has no currency or price weight unit,
        // so construction fails in that case.
        _priceConverter = new UnitConverterPrice(units, _workingDataSet.CurrencyId!.Value, _workingDataSet.PriceWeightUnitId!.Value);
        // Both converters share the same unit list read once from the cache.
        _consumptionConverter = new UnitConverterConsumption(_workingDataSet.UnitSystem, _workingDataSet.ConsumptionWeightUnitId, units);
    }

    /// <summary>
    /// Sends the caller's siteIds unchanged to the API, while the calculator works on the minimal
    /// hierarchy built from them; every site column is editable wherever update permission exists.
    /// </summary>
    public async Task<List<SitePriceOverlayIngredientRow>> LoadDataRowsForMultipleSitePrices(List<int> siteIds, IngredientPricelist ingredientPricelist, int currencyId)
    {
        var siteHierarchy = new Hierarchy<ListSite>(_bestmixSharedBusinessServices.ListObjectCache.Get<ListSite>());
        var minimalSiteHierarchy = siteHierarchy.CreateMinimalHierarchy(siteIds);

        // Prepare data to be sent to API:
        var bestmixFunctionArg = new GetIngredientPricelistSiteOverlayPricesDataArg
        {
            IngredientPriceListIds = new List<int> { ingredientPricelist.Id },
            SiteIds = siteIds,
        };

        // Calling the API function:
        var apiResult = await _bestmixSharedBusinessServices.ExecuteFunction(ApiFunction.GetIngredientPricelistSiteOverlayPricesData, new IngredientPricelist(), new FunctionArgument().WithJsonObject(bestmixFunctionArg));

        // Keyed by ingredient, so a response with two entries for the same IngredientId makes
        // ToDictionary throw.
        var siteOverlays = apiResult.Result.Json.FromJson<List<IngredientPricelistSiteOverlays>>()!
            .ToDictionary(x => x.IngredientId);
        
        // Every readable ingredient with CustomerId -1 gets a row, even one with no persisted
        // overlays.
        var ingredients = _bestmixSharedBusinessServices.ListObjectCache.Get<ListIngredient>().Where(i => i.CustomerId == -1 && i.HasReadPermission).ToList();
        _siteOverlayPricesCalculator = new SiteOverlayPricesCalculator(minimalSiteHierarchy);

        // Both factors are computed once per call as the conversion of the value 1, so every row
        // and site shares them.
        double? conversionFactor = CalculateConversionFactor(ingredientPricelist, currencyId);
        double? consumptionFactor = _consumptionConverter.ConvertValueFromBaseToUnitSystem((double?)1);
        List<SitePriceOverlayIngredientRow> rows = [];
        foreach (var ingredient in ingredients)
        {
            SitePriceOverlayIngredientRow row = new SitePriceOverlayIngredientRow
            {
                IngredientId = ingredient.Id,
                CurrencyId = currencyId,
                PriceWeightUnitId = _workingDataSet.PriceWeightUnitId!.Value,
            };

            // An ingredient missing from the response gets a new overlay object for this price
            // list and ingredient, so the row is still built.
            if (!siteOverlays.TryGetValue(ingredient.Id, out var overlay))
            {
                overlay = new IngredientPricelistSiteOverlays(ingredientPricelist.Id, ingredient.Id);
            }
            
            row.OverlaysBySiteId = overlay.Overlays
                .Select(x => new SitePriceOverlayValue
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
                    MaximumBaseValue = x.Maximum,
                })
                .ToDictionary(x => x.SiteId);

            // With an empty site list no entries are added and no inheritance runs, so the row
            // holds only persisted overlays.
            if (siteIds.Any())
            {
                // Both calculator calls change row.OverlaysBySiteId in place; nothing is returned
                // or reassigned.
                _siteOverlayPricesCalculator.AddMissingOverlays(row.OverlaysBySiteId);
                _siteOverlayPricesCalculator.ApplyOverlayInheritance(row.OverlaysBySiteId);
            }

            //Grid: For displaying values in correct weight unit and currency:
            foreach (var item in row.OverlaysBySiteId.Values)
            {
                item.ConversionFactor = conversionFactor;
                item.ConsumptionFactor = consumptionFactor;
                // The permission result depends only on site and price list, so it is the same for
                // a given site on every row.
                item.IsReadonly = !HasUpdatePermissionForSiteOverlay(item.SiteId, ingredientPricelist.Id);
            }

            rows.Add(row);
        }

        return rows;
    }

    /// <summary>
    /// Builds the hierarchy from the single chosen site and returns its sites with the rows, so the
    /// caller learns which site columns the rows contain.
    /// </summary>
    public async Task<(List<SitePriceOverlayIngredientRow> Rows, List<int> SiteIds)> LoadDataRowsForSingleSitePrices(int siteId, IngredientPricelist ingredientPricelist, int currencyId)
    {
        var siteHierarchy = new Hierarchy<ListSite>(_bestmixSharedBusinessServices.ListObjectCache.Get<ListSite>());
        var minimalSiteHierarchy = siteHierarchy.CreateMinimalHierarchy([siteId]);

        // These ids, not just the chosen site, are sent to the API and decide whether the
        // calculator runs below.
        var siteIds = minimalSiteHierarchy.Entities.Select(s => s.Id).ToList();

        // Prepare data to be sent to API:
        var bestmixFunctionArg = new GetIngredientPricelistSiteOverlayPricesDataArg
        {
            IngredientPriceListIds = new List<int> { ingredientPricelist.Id },
            SiteIds = siteIds,
        };

        // Calling the API function:
        var apiResult = await _bestmixSharedBusinessServices.ExecuteFunction(ApiFunction.GetIngredientPricelistSiteOverlayPricesData, new IngredientPricelist(), new FunctionArgument().WithJsonObject(bestmixFunctionArg));

        // Same response handling as the multi-site load, including the throw on duplicate
        // ingredient ids.
        var siteOverlays = apiResult.Result.Json.FromJson<List<IngredientPricelistSiteOverlays>>()!
            .ToDictionary(x => x.IngredientId);
        
        var ingredients = _bestmixSharedBusinessServices.ListObjectCache.Get<ListIngredient>().Where(i => i.CustomerId == -1 && i.HasReadPermission).ToList();
        _siteOverlayPricesCalculator = new SiteOverlayPricesCalculator(minimalSiteHierarchy);

        double? conversionFactor = CalculateConversionFactor(ingredientPricelist, currencyId);
        double? consumptionFactor = _consumptionConverter.ConvertValueFromBaseToUnitSystem((double?)1);

        List<SitePriceOverlayIngredientRow> rows = [];
        foreach (var ingredient in ingredients)
        {
            SitePriceOverlayIngredientRow row = new SitePriceOverlayIngredientRow
            {
                IngredientId = ingredient.Id,
                CurrencyId = currencyId,
                PriceWeightUnitId = _workingDataSet.PriceWeightUnitId!.Value,
            };

            // Same fallback for ingredients without persisted overlays as in the multi-site load.
            if (!siteOverlays.TryGetValue(ingredient.Id, out var overlay))
            {
                overlay = new IngredientPricelistSiteOverlays(ingredientPricelist.Id, ingredient.Id);
            }

            row.OverlaysBySiteId = overlay.Overlays
                .Select(x => new SitePriceOverlayValue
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
                    MaximumBaseValue = x.Maximum,
                })
                .ToDictionary(x => x.SiteId);

            // Here the list comes from the hierarchy, so it is empty only when the hierarchy has
            // no sites.
            if (siteIds.Any())
            {
                _siteOverlayPricesCalculator.AddMissingOverlays(row.OverlaysBySiteId);
                _siteOverlayPricesCalculator.ApplyOverlayInheritance(row.OverlaysBySiteId); 
            }

            //Grid: For displaying values in correct weight unit and currency:
            foreach (var item in row.OverlaysBySiteId.Values)
            {
                item.ConversionFactor = conversionFactor;
                item.ConsumptionFactor = consumptionFactor;
                // Only the chosen site's cells can be edited; other hierarchy sites are shown
                // read-only.
                item.HasChosenSite = item.SiteId == siteId;
                // Because of `||`, the permission check runs only for the chosen site.
                item.IsReadonly = !item.HasChosenSite || !HasUpdatePermissionForSiteOverlay(item.SiteId, ingredientPricelist.Id);
            }

            rows.Add(row);
        }

        return (rows, siteIds);
    }
    
    /// <summary>
    /// Builds a temporary overlay with CustomerId -1 solely to ask the permission system about
    /// update rights; nothing is stored.
    /// </summary>
    public bool HasUpdatePermissionForSiteOverlay(int siteId, int ingredientPricelistId)
    {
        var permissions = _bestmixSharedBusinessServices.Context.Permissions;
        var overlay = new IngredientPricelistSiteOverlay()
        {
            IngredientPricelistId = ingredientPricelistId,
            SiteId = siteId,
            CustomerId = -1,
        };
        // Passes the remaining permission arguments unchanged.
        return permissions.HasDataPermission(overlay, EntityPermission.Update, false, null, true);
    }
    
    /// <summary>
    /// Requires both read permission on the overlay's site and data read permission on the overlay;
    /// `&amp;&amp;` skips the second check when the first fails.
    /// </summary>
    public bool CanShowOverlay(int siteId, int ingredientPricelistId)
    {
        var overlay = new IngredientPricelistSiteOverlay()
        {
            IngredientPricelistId = ingredientPricelistId,
            SiteId = siteId,
            CustomerId = -1,
        };
        return overlay.Site.HasReadPermission && _bestmixSharedBusinessServices.Context.Permissions.HasDataPermission(overlay, EntityPermission.Read, false, null, true);
    }
    
    /// <summary>
    /// Converts 1.0 from base into the price list's unit system and the given currency; the load
    /// methods store the result as each cell's ConversionFactor.
    /// </summary>
    public double? CalculateConversionFactor(IngredientPricelist ingredientPricelist, int? currencyId)
    {
        return _priceConverter.ConvertValueFromBaseToUnitSystem(1.0, ingredientPricelist, currencyId, true);
    }

    /// <summary>
    /// Uses the calculator from the most recent load and throws NullReferenceException if no load
    /// has run yet.
    /// </summary>
    public void ApplyOverlayInheritance(Dictionary<int, SitePriceOverlayValue> overlaysBySiteId)
    {
        _siteOverlayPricesCalculator.ApplyOverlayInheritance(overlaysBySiteId);
    }
    
    /// <summary>
    /// Colours a cell by where its value comes from. Site -1 always gets no colour. A value with no
    /// InheritedFromSiteId is yellow. A value inherited from a site other than -1 is dark orange. A
    /// null BaseValue gets no colour. For example, BaseValue 5 with InheritedFromSiteId 3 gives
    /// dark orange.
    /// </summary>
    public NorrorelGridCellDecoration ValueDecorating(SitePriceOverlayValue overlay)
    {
        NorrorelGridCellDecoration decoration = new();

        if (overlay.SiteId == -1)
        {
            return decoration;
        }

        if (overlay.BaseValue is not null && overlay.InheritedFromSiteId is null)
        {
            decoration.BackgroundColor = BestmixColor.GridCellColorYellow;
        }
        
        if (overlay.BaseValue is not null && overlay.InheritedFromSiteId is not null and not -1)
        {
            decoration.BackgroundColor = BestmixColor.GridCellColorDarkOrange;
        }
        
        return decoration;
    }
    
    /// <summary>
    /// A direct cell edit is applied as the ReplaceWith option with the new value; unlike
    /// ValueEdited, inheritance is not re-applied.
    /// </summary>
    public Task FixedCostValueEdited(RowCellValue rowCellValue, int siteId)
    {
        var row = (SitePriceOverlayIngredientRow)rowCellValue.CurrentRow;
        // A cell value that is not a double becomes null; a siteId missing from the row throws
        // KeyNotFoundException.
        row.OverlaysBySiteId[siteId].ReplaceFixedCostValue(NorrorelReplaceDialogOption.ReplaceWith.Name, rowCellValue.CellValue as double?);
        
        return Task.CompletedTask;
    }
    
    /// <summary>
    /// Shows nothing for a null or empty selection; otherwise opens a numeric replace dialog whose
    /// callback applies the chosen option to each selected row's overlay for this site.
    /// </summary>
    public async Task ReplaceFixedCostValue(System.Collections.IList rows, int siteId, string caption)
    {
        if (rows != null && rows.Count > 0)
        {
            var replaceDialog = new ReplaceNumericalDialogViewModel(
                columnDisplayToken: BestmixToken.UiLabel_ReplaceFixedCostValue
                    .WithParams(caption),
                inputType: ReplaceInputType.Numeric,
                replaceMethod: inputFields =>
                {
                    // Throws InvalidCastException if the list holds anything other than
                    // SitePriceOverlayIngredientRow; ToList copies the selection before the loop.
                    foreach (var row in rows.Cast<SitePriceOverlayIngredientRow>().Select(x => x).ToList())
                    {
                        // The dialog's old-value input goes along too, so options that depend on
                        // the old value can use it.
                        row.OverlaysBySiteId[siteId].ReplaceFixedCostValue(inputFields.SelectedReplaceOptionName, inputFields.NumericDoubleInput, inputFields.NumericDoubleOldValue);
                    }
                    
                    return Task.CompletedTask;
                });

            await ViewModelBase.ApplicationServices.DialogProvider.ShowDialog(replaceDialog);
        }
    }

    public Task ValueEdited(RowCellValue rowCellValue, int siteId)
    {
        var row = (SitePriceOverlayIngredientRow)rowCellValue.CurrentRow;
        row.OverlaysBySiteId[siteId].ReplacePriceValue(NorrorelReplaceDialogOption.ReplaceWith.Name, rowCellValue.CellValue as double?);
        // Re-runs inheritance after the change, so values inherited from the edited site reflect
        // the new price.
        ApplyOverlayInheritance(row.OverlaysBySiteId);
        
        return Task.CompletedTask;
    }

    /// <summary>
    /// Sends only changed rows, and within them only changed site overlays, as base values. After
    /// the call it marks all overlays as persisted.
    /// </summary>
    public async Task SaveChanges(List<SitePriceOverlayIngredientRow> rows, int ingredientPricelistId)
    {
        var arg = new ExecuteIngredientPricelistSiteOverlayPricesArg
        {
            ChangedIngredients = []
        };
        
        foreach (var row in rows.Where(x => x.HasChanges))
        {
            var persistedSiteOverlay = new IngredientPricelistSiteOverlays
            {
                IngredientId = row.IngredientId,
                IngredientPricelistId = ingredientPricelistId,
            };
            foreach (var overlay in row.OverlaysBySiteId.Values.Where(x => x.HasChanges))
            {
                // The persisted overlay is built from the Base values, so the display conversion
                // factors are not applied.
                persistedSiteOverlay.Overlays.Add(
                    new SitePriceOverlay(
                        overlay.SiteId,
                        overlay.BaseValue,
                        overlay.FixedCostBaseValue,
                        overlay.MinimumBaseValue,
                        overlay.MaximumBaseValue));
            }

            arg.ChangedIngredients.Add(persistedSiteOverlay);
        }
         
        // The API response is not read; the original values below are reset once the awaited call
        // completes.
        await _bestmixSharedBusinessServices.ExecuteFunction(ApiFunction.ExecuteIngredientPricelistSiteOverlayPrices, new IngredientPricelist(), new FunctionArgument().WithJsonObject(arg));
        
        // Setting the new original value:
        foreach (var overlay in rows.SelectMany(row => row.OverlaysBySiteId.Values))
        {
            // The persisted and fixed-cost originals come from the Current* properties, while
            // minimum and maximum come from the Base properties.
            overlay.OriginalPersistedValue = overlay.CurrentPersistedValue;
            overlay.OriginalFixedCostValue = overlay.CurrentFixedCostValue;
            overlay.OriginalMinimumValue = overlay.MinimumBaseValue;
            overlay.OriginalMaximumValue = overlay.MaximumBaseValue;
        }
    }
}
