/*
 * Holds the shared business services for price-list helpers and fills each price entry's display
 * values in the list's own currency. Two conversion factors are computed once, one with the price
 * weight unit applied and one without. Each entry picks one of them by its packaging flag.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.MaterialPriceLists;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Business.Helpers.HasMaterialPrices;

public class HasMaterialPricesHelper
{
    protected readonly IBestmixSharedBusinessServices SharedBusinessServices;

    public HasMaterialPricesHelper(IBestmixSharedBusinessServices sharedBusinessServices)
    {
        SharedBusinessServices = sharedBusinessServices;
    }

    public async Task SetVisualValues(IHasMaterialPrices hasMaterialsPrices, IList<MaterialPriceValue> priceValues)
    {
        var converter = await UnitConverterFactory.BuildUnitPriceConverter(SharedBusinessServices);
        var context = SharedBusinessServices.Context;
        WorkingDataSet workingDataSet = new WorkingDataSet(context);
        ApplicationSettings applicationSettings2 = new ApplicationSettings(context);
        // Falls back from the working data set to the application base weight unit, then 0; the
        // result is stamped on every entry.
        int priceWeightUnitId = (workingDataSet.PriceWeightUnitId ?? applicationSettings2.BaseUnitWeightId) ?? 0;
        double? price = converter.ConvertValueFromBaseToUnitSystem(1.0, hasMaterialsPrices, hasMaterialsPrices.UnitId, applyPriceWeightUnit: true);
        double? priceByPiece = converter.ConvertValueFromBaseToUnitSystem(1.0, hasMaterialsPrices, hasMaterialsPrices.UnitId, applyPriceWeightUnit: false);

        foreach (MaterialPriceValue i in priceValues)
        {
            // With a per-piece factor of 2 and a weighted factor of 3, a value of 5 shows 10 for
            // packaging and 15 otherwise.
            double? priceByUnit = (i.IsPackagingMaterial ? priceByPiece : price);
            i.CurrencyId = hasMaterialsPrices.UnitId;
            i.PriceWeightUnitId = priceWeightUnitId;
            i.VisualValue.Value = i.Value * priceByUnit;
            i.VisualValue.FixedCostValue = i.FixedCostValue * priceByUnit;

            // Only these modes tie the persisted flag to whether a stored Value exists; Empty and
            // Manual keep their flag.
            if (i.VisualValue.OverlayMode is not PriceOverlayMode.Empty and not  PriceOverlayMode.Manual)
            {
                i.VisualValue.IsActuallyPersistedInDatabase = i.Value.HasValue;
            }
        }
    }
}
