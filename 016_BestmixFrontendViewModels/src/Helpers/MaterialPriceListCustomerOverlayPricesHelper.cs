/*
 * Turns a material price list's per-customer overlay prices into editable grid rows for
 * ingredients, recipes and products, and sends edited values back. Each load method calls the
 * overlay data API function, deserializes the result and keys it by material type name and id. It
 * then builds one row per readable material whose CustomerId is -1. Grid callbacks recolour cells
 * and, after an edit, replace the value and rerun inheritance across the row. SaveChanges sends
 * only changed overlays, then copies each overlay's current persisted value into its original one;
 * the converter and working data set built in the constructor are shared by every call.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.ListObjects;
using Bestmix.Business.Helpers.IngredientPricelistOverlays;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.IngredientPricelistOverlays;
using Bestmix.Domain.Dtos.MaterialPriceLists;
using Bestmix.Domain.FunctionArguments.MaterialPriceList;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Frontend.ViewModels.Dtos.PriceOverlay;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Helpers;

public class MaterialPriceListCustomerOverlayPricesHelper
{
    private readonly BestmixSharedBusinessServices _bestmixSharedBusinessServices;
    /// <summary>
    /// Built once with every cached unit and the working data set's currency and price weight unit,
    /// then reused for each conversion factor.
    /// </summary>
    private readonly UnitConverterPrice _priceConverter;
    private readonly WorkingDataSet _workingDataSet;

    public MaterialPriceListCustomerOverlayPricesHelper(BestmixSharedBusinessServices bestmixSharedBusinessServices)
    {
        _bestmixSharedBusinessServices = bestmixSharedBusinessServices;
        // Gives the default currency and price weight unit; the .Value calls here and in
        // CreateMaterialRows throw InvalidOperationException if either is null.
        _workingDataSet = new WorkingDataSet(_bestmixSharedBusinessServices.Context);

        var allUnits = _bestmixSharedBusinessServices.ListObjectCache.Get<ListUnit>();
        _priceConverter = new UnitConverterPrice(allUnits, _workingDataSet.CurrencyId.Value, _workingDataSet.PriceWeightUnitId.Value);
    }

    /// <summary>
    /// Every overlay is editable here unless the user lacks update permission for that customer,
    /// because no chosen customer is passed on.
    /// </summary>
    public async Task<CustomerPriceData> LoadDataRowsForMultipleCustomerPrices(
        List<int> customerIds,
        MaterialPriceList materialPriceList,
        int currencyId,
        List<ListIngredient> ingredients,
        List<ListRecipe> recipes,
        List<ListProduct> products)
    {
        var arg = new GetMaterialPriceListCustomerOverlayPricesDataArg
        {
            MaterialPriceListIds = [materialPriceList.Id],
            CustomerIds = customerIds
        };

        var overlayResult = await _bestmixSharedBusinessServices.ExecuteFunction(ApiFunction.GetMaterialPriceListCustomerOverlayPricesData, new MaterialPriceList(), arg);
        var overlayList = JsonExtensions.FromJson<List<MaterialPriceListCustomerOverlays>>(overlayResult.Result.Json!);
        // ToDictionary throws ArgumentException if the API returns two entries with the same
        // material type name and id.
        var batchProcessingRowsByMaterialTypedId = overlayList.ToDictionary(x => NorrorelTypedId.Create(x.MaterialTypeName, x.MaterialId));

        // Only materials whose CustomerId equals -1 and that the user can read become rows; all
        // others are dropped before rows are built.
        var ingredientMaterials = ingredients.Where(x => x.CustomerId == -1 && x.HasReadPermission).ToList();
        var recipeMaterials = recipes.Where(x => x.CustomerId == -1 && x.HasReadPermission).ToList();
        var productMaterials = products.Where(x => x.CustomerId == -1 && x.HasReadPermission).ToList();

        var conversionFactor = CalculateConversionFactor(materialPriceList, currencyId);
        _priceConverter.ConvertValueFromBaseToUnitSystem(1, null);

        return new CustomerPriceData
        {
            IngredientRows = CreateMaterialRows(ingredientMaterials, currencyId, conversionFactor, materialPriceList, batchProcessingRowsByMaterialTypedId, customerIds),
            RecipeRows = CreateMaterialRows(recipeMaterials, currencyId, conversionFactor, materialPriceList, batchProcessingRowsByMaterialTypedId, customerIds),
            ProductRows = CreateMaterialRows(productMaterials, currencyId, conversionFactor, materialPriceList, batchProcessingRowsByMaterialTypedId, customerIds)
        };
    }

    /// <summary>
    /// Loads only the one customer's overlays, and passes that customer as the chosen one so that
    /// any other customer overlay in a row is read-only.
    /// </summary>
    public async Task<CustomerPriceData> LoadDataRowsForSingleCustomerPrices(
        int customerId,
        MaterialPriceList materialPriceList,
        int currencyId,
        List<ListIngredient> ingredients,
        List<ListRecipe> recipes,
        List<ListProduct> products)
    {
        var arg = new GetMaterialPriceListCustomerOverlayPricesDataArg
        {
            MaterialPriceListIds = [materialPriceList.Id],
            CustomerIds = [customerId]
        };

        var overlayResult = await _bestmixSharedBusinessServices.ExecuteFunction(ApiFunction.GetMaterialPriceListCustomerOverlayPricesData, new MaterialPriceList(), arg);
        var overlayList = JsonExtensions.FromJson<List<MaterialPriceListCustomerOverlays>>(overlayResult.Result.Json!);
        var batchProcessingRowsByMaterialTypedId = overlayList.ToDictionary(x => NorrorelTypedId.Create(x.MaterialTypeName, x.MaterialId));

        var ingredientMaterials = ingredients.Where(x => x.CustomerId == -1 && x.HasReadPermission).ToList();        
        var recipeMaterials = recipes.Where(x => x.CustomerId == -1 && x.HasReadPermission).ToList();
        var productMaterials = products.Where(x => x.CustomerId == -1 && x.HasReadPermission).ToList();

        // Computed once and copied onto every overlay value of every row below.
        var conversionFactor = CalculateConversionFactor(materialPriceList, currencyId);

        return new CustomerPriceData
        {
            IngredientRows = CreateMaterialRows(ingredientMaterials, currencyId, conversionFactor, materialPriceList, batchProcessingRowsByMaterialTypedId, [customerId], customerId),
            RecipeRows = CreateMaterialRows(recipeMaterials, currencyId, conversionFactor, materialPriceList, batchProcessingRowsByMaterialTypedId, [customerId], customerId),
            ProductRows = CreateMaterialRows(productMaterials, currencyId, conversionFactor, materialPriceList, batchProcessingRowsByMaterialTypedId, [customerId], customerId)
        };
    }

    /// <summary>
    /// Builds one row per material, in input order, with a dictionary of overlay values keyed by
    /// customer id, so the grid can show one column per customer.
    /// </summary>
    private List<CustomerPriceOverlayMaterialRow<TListObject>> CreateMaterialRows<TListObject>(
        IEnumerable<TListObject> materials,
        int currencyId,
        double? conversionFactor,
        MaterialPriceList materialPriceList,
        Dictionary<NorrorelTypedId, MaterialPriceListCustomerOverlays> batchProcessingRowsByMaterialTypedId,
        List<int> customerIds,
        int? chosenCustomer = null)
        where TListObject : class, IListObject
    {
        var result = new List<CustomerPriceOverlayMaterialRow<TListObject>>();

        foreach (var material in materials)
        {
            var row = new CustomerPriceOverlayMaterialRow<TListObject>
            {
                MaterialId = material.Id,
                Material = material,
                CurrencyId = currencyId,
                PriceWeightUnitId = _workingDataSet.PriceWeightUnitId!.Value
            };

            // The key must match the one built from the API data, the mapped domain type name plus
            // id; on a miss a new overlays object is created from the list id, material id and
            // type name, so every material still gets a row.
            if (!batchProcessingRowsByMaterialTypedId.TryGetValue(NorrorelTypedId.Create(material.GetMappedDomainType().Name, material.Id), out var overlayData))
            {
                overlayData = new MaterialPriceListCustomerOverlays(materialPriceList.Id, material.Id, material.GetMappedDomainType().Name!);
            }
            
            // All three values start equal to the loaded value; ToDictionary throws if one
            // material holds two overlays for the same customer.
            row.OverlaysByCustomerId = overlayData.Overlays.Select(x => new CustomerPriceOverlayValue
            {
                CustomerId = x.CustomerId,
                BaseValue = x.Value,
                OriginalPersistedValue = x.Value,
                CurrentPersistedValue = x.Value
            }).ToDictionary(x => x.CustomerId);            

            // Gets the requested customer ids before inheritance runs, so inheritance works on the
            // finished dictionary.
            CustomerOverlayPricesCalculator.AddMissingOverlays(row.OverlaysByCustomerId, customerIds);
            CustomerOverlayPricesCalculator.ApplyOverlayInheritance(row.OverlaysByCustomerId);
            foreach (var overlay in row.OverlaysByCustomerId.Values)
            {
                overlay.ConversionFactor = conversionFactor;
                var isChosenCustomer = chosenCustomer.HasValue && overlay.CustomerId == chosenCustomer.Value;
                // && binds tighter than ||, so this reads (a chosen customer is set and this is
                // not it) or no update permission. Example: chosen 5, overlay for 7 is read-only
                // whatever the permission; overlay for 5 is read-only only without permission.
                overlay.IsReadonly = chosenCustomer.HasValue && !isChosenCustomer || !HasUpdatePermissionForCustomerOverlay(overlay.CustomerId, materialPriceList.Id);
            }

            result.Add(row);
        }

        return result;
    }
    
    public bool HasUpdatePermissionForCustomerOverlay(int customerId, int materialPriceListId)
    {
        var permissions = _bestmixSharedBusinessServices.Context.Permissions;
        // The overlay object is never saved; it exists only so the permission check has a price
        // list, site -1 and customer to test.
        var overlay = new MaterialPriceListCustomerOverlay { MaterialPriceListId = materialPriceListId, SiteId = -1, CustomerId = customerId };
        return permissions.HasDataPermission(overlay, Norrorel.Framework.Enums.EntityPermission.Update);
    }

    public double? CalculateConversionFactor(MaterialPriceList materialPriceList, int? currencyId)
    {
        // Converts the value 1 from base units into the price list's unit system and currency, so
        // the result is the multiplier for one base unit; it may be null.
        return _priceConverter.ConvertValueFromBaseToUnitSystem(1, materialPriceList, currencyId);
    }

    public void ApplyOverlayInheritance(Dictionary<int, CustomerPriceOverlayValue> overlaysByCustomerId)        
    {
        CustomerOverlayPricesCalculator.ApplyOverlayInheritance(overlaysByCustomerId);
    }

    public NorrorelGridCellDecoration ValueDecorating(CustomerPriceOverlayValue overlay)
    {
        var decoration = new NorrorelGridCellDecoration();

        // Overlays with customer id -1 keep the default decoration.
        if (overlay.CustomerId == -1)
        {
            return decoration;
        }

        if (overlay.BaseValue != null)
        {
            // Yellow marks a value set on this customer itself; null or inherited values keep the
            // default look.
            if (overlay.InheritedFromCustomerId == null)
            {
                decoration.BackgroundColor = BestmixColor.GridCellColorYellow;
            }
        }

        return decoration;
    }

    public Task ValueEdited<TListObject>(RowCellValue rowCellValue, int customerId)
        where TListObject : class, IListObject
    {        
        // Throws InvalidCastException if the grid row is not a row of this material type, and
        // KeyNotFoundException below if the customer has no overlay in it.
        var model = (CustomerPriceOverlayMaterialRow<TListObject>)rowCellValue.CurrentRow;
                
        // A cell value that is not a double turns into null through the as cast.
        model.OverlaysByCustomerId[customerId].ReplacePriceValue(NorrorelReplaceDialogOption.ReplaceWith.Name, rowCellValue.CellValue as double?);
        // Reruns inheritance on the whole row, because a changed value can affect the overlays of
        // other customers in it.
        ApplyOverlayInheritance(model.OverlaysByCustomerId);

        return Task.CompletedTask;
    }       

    public async Task SaveChanges(CustomerPriceData priceData, int materialPriceListId)
    {
        // One argument collects every material kind, so all edits go out in a single API call.
        var arg = new SaveMaterialPriceListCustomerOverlayPricesDataArg { ChangedMaterials = [] };

        AddChangedMaterials(arg, priceData.IngredientRows, materialPriceListId);
        AddChangedMaterials(arg, priceData.RecipeRows, materialPriceListId);
        AddChangedMaterials(arg, priceData.ProductRows, materialPriceListId);

        await _bestmixSharedBusinessServices.ExecuteFunction(ApiFunction.SaveMaterialPriceListCustomerOverlayPricesData, new MaterialPriceList(), arg);
      
        // These run only after the save call returns; if it throws, the originals stay as they
        // were and the edits remain pending for the next save.
        SetOriginalValues(priceData.IngredientRows);
        SetOriginalValues(priceData.RecipeRows);
        SetOriginalValues(priceData.ProductRows);
    }

    private static void AddChangedMaterials<TListObject>(SaveMaterialPriceListCustomerOverlayPricesDataArg arg, List<CustomerPriceOverlayMaterialRow<TListObject>> rows, int materialPriceListId)
        where TListObject : class, IListObject
    {
        // Rows without changes are skipped, so an empty ChangedMaterials list is sent when nothing
        // was edited.
        foreach (var row in rows.Where(x => x.HasChanges))
        {
            var changedRow = new MaterialPriceListCustomerOverlays
            {
                MaterialId = row.MaterialId,
                MaterialTypeName = row.Material.GetMappedDomainType().Name!,
                MaterialPriceListId = materialPriceListId
            };

            // Within a changed row only overlays that report changes are sent, each as customer id
            // plus BaseValue.
            foreach (var overlay in row.OverlaysByCustomerId.Values.Where(x => x.HasChanges))
            {
                changedRow.Overlays.Add(new CustomerPriceOverlay(overlay.CustomerId, overlay.BaseValue));
            }
            
            arg.ChangedMaterials.Add(changedRow);
        }       
    }

    private static void SetOriginalValues<TListObject>(List<CustomerPriceOverlayMaterialRow<TListObject>> rows)
        where TListObject : class, IListObject
    {
        foreach (var overlayValue in rows.SelectMany(row => row.OverlaysByCustomerId.Values))
        {
            // Copies every overlay, changed or not, so after a save each original value equals its
            // current persisted value.
            overlayValue.OriginalPersistedValue = overlayValue.CurrentPersistedValue;
        }
    }
}
