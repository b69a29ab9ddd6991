/*
 * Prepares the ingredient price values of a price-holding object for the client.
 * InitializeForClient clones the stored values, adds empty entries for visible ingredients that
 * have no price yet, scales prices into the holder's currency and price weight unit, fills overlay
 * descriptions, converts consumption limits, and finally casts to DTOs ordered by ingredient id.
 * Working on clones leaves the holder's own list unchanged. The public SetVisualValues overload
 * separately recomputes the display price and unit text of existing DTOs for a chosen currency.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.ListObjects;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.IngredientOverlays;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.IngredientPricelists;
using Bestmix.Domain.Dtos.QueryDefinitions.Product;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Business.Helpers.HasIngredientPrices;

public class HasIngredientPricesHelper
{
    private readonly IBestmixSharedBusinessServices _sharedBusinessServices;

    public HasIngredientPricesHelper(IBestmixSharedBusinessServices sharedBusinessServices)
    {
        _sharedBusinessServices = sharedBusinessServices;
    }

    /// <summary>
    /// Filling comes first so that added empty entries also receive visual values, overlay
    /// descriptions and consumption conversion.
    /// </summary>
    public async Task<List<IngredientPriceValueDto>> InitializeForClient(IHasIngredientPrices hasIngredientPrices, UnitConverterConsumption consumptionConverter)
    {
        // Fill missing ingredients
        var priceValues = FillMissingIngredients(hasIngredientPrices);

        await SetVisualValues(hasIngredientPrices, priceValues);

        // Price overlays
        await SetIngredientOverlayDescriptionsForCustomer(hasIngredientPrices.CustomerId, priceValues);

        // Consumption
        SetConsumptionVisualValues(consumptionConverter, priceValues);

        // Convert to DTO
        return priceValues.Select(p => (IngredientPriceValueDto)p).OrderBy(p => p.IngId).ToList();
    }

    /// <summary>
    /// Een clone wordt gemaakt, zodat deze in het domain object ongewijzigd blijven.
    /// Deze komen namelijk soms in directe combinatie met andere items, en mochten de waarden gelijk zijn aan de default, dan zou het domain object opeens wel ingevuld zijn.
    /// </summary>
    private List<IngredientPriceValue> FillMissingIngredients(IHasIngredientPrices hasIngredientPrices)
    {
        var priceValues = hasIngredientPrices.IngredientPriceValues.Select(v => v.Clone()).ToList();

        var allIngredients = _sharedBusinessServices.ListObjectCache.Get<ListIngredient>().ToList();
        // A holder CustomerId of -1 keeps every ingredient; otherwise ingredients with CustomerId
        // -1 or the holder's own customer are kept, and then only those the user may read.
        var customerAndBestmixIngredients = allIngredients
            .Where(i => hasIngredientPrices.CustomerId == -1 ? true : i.CustomerId == -1 || i.CustomerId == hasIngredientPrices.CustomerId) // Bestmix altijd
            .Where(i => i.HasReadPermission)
            .ToList();
        
        // Ids are added while looping, so a second ingredient with the same id never produces a
        // second empty entry.
        var usedIds = new HashSet<int>(hasIngredientPrices.IngredientPriceValues.Select(x => x.IngredientId));

        foreach (var ingredient in customerAndBestmixIngredients)
        {
            if (!usedIds.Contains(ingredient.Id))
            {
                usedIds.Add(ingredient.Id);
                priceValues.Add(new IngredientPriceValue()
                {
                    IngredientId = ingredient.Id
                });
            }
        }

        return priceValues;
    }

    public async Task SetVisualValues(IHasIngredientPrices hasIngredientPrices, List<IngredientPriceValueDto> priceValues, ListUnit currency)
    {
        var priceConverter = await UnitConverterFactory.BuildUnitPriceConverter(_sharedBusinessServices, null, null, null);
        var workingDataSet = new WorkingDataSet(_sharedBusinessServices.Context);
        var settings = new ApplicationSettings(_sharedBusinessServices.Context);
        // The price weight unit comes from the working data set, else from the base weight unit
        // setting, else 0.
        var priceWeightUnitId = workingDataSet.PriceWeightUnitId ?? settings.BaseUnitWeightId.GetValueOrDefault();
        
        var priceWeightUnit = _sharedBusinessServices.ListObjectCache.Get<ListUnit>(priceWeightUnitId);
        var ratio = priceConverter.ConvertValueFromBaseToUnitSystem(1, hasIngredientPrices, currency.Id, applyPriceWeightUnit: true);
        
        foreach (var dto in priceValues)
        {
            var priceValue = hasIngredientPrices.IngredientPriceValues.GetByDomainKey(dto.DomainKey) ?? new IngredientPriceValue
            {
                IngredientId = dto.IngId
            };

            dto.Price = priceValue.Value * ratio ?? null;
            dto.Unit = $"{currency?.DescriptionOrNoDescription} / {priceWeightUnit?.DescriptionOrNoDescription} {dto.IngPriceBase}";
        }
    }

    /// <summary>
    /// Uses the holder's own UnitId as currency and stamps currency and price weight unit ids on
    /// every value; null Value or FixedCostValue stay null after scaling.
    /// </summary>
    private async Task SetVisualValues(IHasIngredientPrices hasIngredientPrices, List<IngredientPriceValue> priceValues)
    {
        var priceConverter = await UnitConverterFactory.BuildUnitPriceConverter(_sharedBusinessServices, null, null, null);
        var workingDataSet = new WorkingDataSet(_sharedBusinessServices.Context);
        var settings = new ApplicationSettings(_sharedBusinessServices.Context);
        var priceWeightUnitId = workingDataSet.PriceWeightUnitId ?? settings.BaseUnitWeightId.GetValueOrDefault();
        var ratio = priceConverter.ConvertValueFromBaseToUnitSystem(1, hasIngredientPrices, hasIngredientPrices.UnitId, applyPriceWeightUnit: true);

        foreach (var dto in priceValues)
        {
            dto.CurrencyId = hasIngredientPrices.UnitId;
            dto.PriceWeightUnitId = priceWeightUnitId;
            dto.VisualValue.Value = dto.Value * ratio;
            dto.VisualValue.FixedCostValue = dto.FixedCostValue * ratio;

            // The persisted flag is left untouched for the two hide modes; otherwise it is true
            // only when a stored Value exists, so entries added by FillMissingIngredients get
            // false.
            if (dto.VisualValue.OverlayMode != PriceOverlayMode.HideAlways && dto.VisualValue.OverlayMode != PriceOverlayMode.HideAlterationIngredient)
            {
                dto.VisualValue.IsActuallyPersistedInDatabase = dto.Value != null;
            }
        }
    }

    /// <summary>
    /// De overlay descriptions moeten opgehaald worden op het moment dat we de price values naar de client brengen. 
    /// </summary>
    private async Task SetIngredientOverlayDescriptionsForCustomer(int customerId, List<IngredientPriceValue> priceValues)
    {
        var overlaysHelper = new OverlaysHelper(_sharedBusinessServices);
        await overlaysHelper.SetIngredientOverlayDescriptionsForCustomer(customerId, priceValues);
    }

    private static void SetConsumptionVisualValues(UnitConverterConsumption consumptionConverter, List<IngredientPriceValue> priceValues)
    {
        // Entries with neither a minimum nor a maximum are skipped and keep their visual limits as
        // they are.
        foreach (var ingredientPriceValue in priceValues.Where(x => x.Minimum != null || x.Maximum != null))
        {
            ingredientPriceValue.VisualMinimum = consumptionConverter.ConvertValueFromBaseToUnitSystem(ingredientPriceValue.Minimum);
            ingredientPriceValue.VisualMaximum = consumptionConverter.ConvertValueFromBaseToUnitSystem(ingredientPriceValue.Maximum);
        }
    }
}
