/*
 * Prepares a material price list for display. InitializeForClient takes the stored entries for the
 * material type TListObject and adds a blank entry for each visible material that has none. It
 * then fills their display prices through the base SetVisualValues, converts consumption limits,
 * and returns DTOs sorted by material id. The separate SetVisualValues overload rewrites price and
 * unit text on DTOs for a chosen currency, reading stored values back by domain key.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.MaterialPriceLists;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.DomainObjects;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers.HasMaterialPrices;

public class HasMaterialPricesHelper<TListObject> : HasMaterialPricesHelper where TListObject : class, IListObject, IMaterial
{
    public HasMaterialPricesHelper(IBestmixSharedBusinessServices sharedBusinessServices) : base(sharedBusinessServices)
    { }

    public async Task<List<MaterialPriceValueDto>> InitializeForClient(IHasMaterialPrices hasMaterialsPrices, UnitConverterConsumption consumptionConverter, IList<TListObject> allMaterials)
    {
        List<MaterialPriceValue> priceValues = FillMissingMaterials(hasMaterialsPrices, allMaterials);
        await SetVisualValues(hasMaterialsPrices, priceValues);
        SetConsumptionVisualValues(consumptionConverter, priceValues);

        // Ordering by MaterialId mixes stored and newly added entries into one sequence, whatever
        // order they were gathered in.
        return priceValues.Select(p => (MaterialPriceValueDto)p).OrderBy(p => p.MaterialId).ToList();
    }

    private List<MaterialPriceValue> FillMissingMaterials(IHasMaterialPrices hasMaterialsPrices, IList<TListObject> allMaterials)
    {
        List<MaterialPriceValue> priceValues = hasMaterialsPrices.MaterialPriceValues
            .Where(v => v.MaterialTypeName == NorrorelDomainType.GetByType(typeof(TListObject)).Name)
            .Select(v => v.Clone()).ToList();

        // A CustomerId of -1 on the price list turns the filter off; otherwise a material passes
        // if it has no customer, is shared (CustomerId -1) or belongs to the same customer.
        IEnumerable<TListObject> filteredMaterials = hasMaterialsPrices.CustomerId != -1
            ? allMaterials.Where(m => m is not IHasCustomer customer || customer.CustomerId == -1 || customer.CustomerId == hasMaterialsPrices.CustomerId)
            : allMaterials;

        var visibleMaterials = filteredMaterials.Where(i => i.HasReadPermission).ToList();
        // Ids come from the stored entries, so Add below returns false for a material that already
        // has one. An id added here also makes a repeated material reuse the entry just created
        // instead of adding a second.
        HashSet<int> materialIdsExisting = new(hasMaterialsPrices.MaterialPriceValues.Where(v => v.MaterialTypeName == NorrorelDomainType.GetByType(typeof(TListObject)).Name).Select(x => x.MaterialId));
        foreach (TListObject material in visibleMaterials)
        {
            if (!materialIdsExisting.Add(material.Id))
            {
                MaterialPriceValue existingValue = priceValues.FirstOrDefault(x => x.MaterialId == material.Id);
                if (existingValue != null)
                {
                    existingValue.Material = material;
                }
            }
            else
            {
                priceValues.Add(new MaterialPriceValue()
                {
                    MaterialTypeName = NorrorelDomainType.GetByType(typeof(TListObject)).Name,
                    MaterialId = material.Id,
                    Material = material
                });
            }
        }

        return priceValues;
    }

    public async Task SetVisualValues(IHasMaterialPrices hasMaterialsPrices, List<MaterialPriceValueDto> priceValues, ListUnit currency)
    {
        var converter = await UnitConverterFactory.BuildUnitPriceConverter(SharedBusinessServices);
        WorkingDataSet workingDataSet = new WorkingDataSet(SharedBusinessServices.Context);
        ApplicationSettings applicationSettings = new ApplicationSettings(SharedBusinessServices.Context);
        // The price weight unit comes from the working data set, else the application base weight
        // unit, else 0. If the cache yields no unit, the ?. below leaves that part of the label
        // empty.
        int priceWeightUnitId = (workingDataSet.PriceWeightUnitId ?? applicationSettings.BaseUnitWeightId) ?? 0;
        ListUnit priceWeightUnit = SharedBusinessServices.ListObjectCache.Get<ListUnit>(priceWeightUnitId);

        // One factor serves every row: if 1.0 converts to 0.5, a stored Value of 8 gives Price 4.
        // A null Value or a null factor gives a null Price.
        double? price = converter.ConvertValueFromBaseToUnitSystem(1.0, hasMaterialsPrices, currency.Id, applyPriceWeightUnit: true);

        foreach (MaterialPriceValueDto dto in priceValues)
        {
            MaterialPriceValue value = hasMaterialsPrices.MaterialPriceValues.GetByDomainKey(dto.DomainKey);
            if (value == null)
            {
                // A DTO without a stored entry gets a placeholder that is never added to the
                // collection and is only read for its value and packaging flag.
                value = new MaterialPriceValue();
                value.MaterialTypeName = NorrorelDomainType.GetByType(typeof(TListObject)).Name;
                value.MaterialId = dto.MaterialId;
            }

            dto.Price = value.Value * price;
            if (value.IsPackagingMaterial)
            {
                dto.Unit = currency.DescriptionOrNoDescription + " / "+  dto?.MaterialMeasureDescription;
            }
            else
            {
                dto.Unit = $"{currency.DescriptionOrNoDescription} / {priceWeightUnit?.DescriptionOrNoDescription} {dto.MaterialPriceBase}";
            }
        }
    }


    private static void SetConsumptionVisualValues(UnitConverterConsumption consumptionConverter, List<MaterialPriceValue> priceValues)
    {
        // Entries with neither limit are skipped; for the rest both limits are converted, even
        // when one is null.
        foreach (MaterialPriceValue i in priceValues.Where(x => x.Minimum.HasValue || x.Maximum.HasValue))
        {
            i.VisualMinimum = consumptionConverter.ConvertValueFromBaseToUnitSystem(i.Minimum);
            i.VisualMaximum = consumptionConverter.ConvertValueFromBaseToUnitSystem(i.Maximum);
        }
    }
}
