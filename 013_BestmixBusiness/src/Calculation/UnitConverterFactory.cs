/*
 * Builds each kind of unit converter from cached list data. Each public builder first resolves a
 * unit-system id, falling back to the working data set when none is passed. It then calls
 * CacheGeneral to load all units and that one unit system, whose base units are set from
 * application settings. Some builders then do more: they cache nutrients or coefficients, or read
 * consumption, currency and price-weight defaults. Each list is loaded by awaiting
 * CacheListObjects before it is read with Get.
 */
using Norrorel.Framework.Exceptions;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Bestmix.Business.Calculation;

public class UnitConverterFactory
{
    /// <summary>
    /// Resolves the unit system, loads the general lists, then awaits nutrient caching before
    /// building the converter from the unit system and units.
    /// </summary>
    public static async Task<UnitConverterNutrient> BuildUnitNutrientConverter(
        IBestmixSharedBusinessServices businessServices,
        int? overrideUnitSystemId = null)
    {
        // The .Value on the next line relies on GetUnitSystemId returning either the passed id or
        // a working-data-set id that Ensure.That has checked.
        overrideUnitSystemId = GetUnitSystemId(businessServices, overrideUnitSystemId);
        var (units, unitSystem) = await CacheGeneral(businessServices, overrideUnitSystemId.Value);
        await businessServices.ListObjectCache.CacheListObjects<ListNutrient>();

        var retVal = new UnitConverterNutrient(unitSystem, units);

        return retVal;
    }

    /// <summary>
    /// A passed id is returned unchanged, and the working data set is not read. For example,
    /// passing 3 returns 3. Only when the argument is null is WorkingDataSet.UnitSystemId read and
    /// checked with Ensure.That, with a message naming the unset setting.
    /// </summary>
    private static int? GetUnitSystemId(IBestmixSharedBusinessServices businessServices, int? overrideUnitSystemId)
    {
        if (overrideUnitSystemId == null)
        {
            overrideUnitSystemId = businessServices.WorkingDataSet.UnitSystemId;
            Ensure.That(overrideUnitSystemId.HasValue, "UnitSystemid in WorkingDataset not set");
        }

        return overrideUnitSystemId;
    }

    /// <summary>
    /// Follows the general caching with coefficient caching. The whole cached coefficient list is
    /// then handed to the converter alongside the unit system and units.
    /// </summary>
    public static async Task<UnitConverterCoefficient> BuildUnitCoefficientConverter(
        IBestmixSharedBusinessServices businessServices,
        int? overrideUnitSystemId = null)
    {
        overrideUnitSystemId = GetUnitSystemId(businessServices, overrideUnitSystemId);
        var (units, unitSystem) = await CacheGeneral(businessServices, overrideUnitSystemId.Value);
        await businessServices.ListObjectCache.CacheListObjects<ListCoefficient>();
        var coefficients = businessServices.ListObjectCache.Get<ListCoefficient>();

        var retVal = new UnitConverterCoefficient(unitSystem, units, coefficients);

        return retVal;
    }

    public static async Task<UnitConverterComposition> BuildUnitCompositionConverter(
        IBestmixSharedBusinessServices businessServices,
        int? overrideUnitSystemId = null)
    {
        overrideUnitSystemId = GetUnitSystemId(businessServices, overrideUnitSystemId);
        var (units, unitSystem) = await CacheGeneral(businessServices, overrideUnitSystemId.Value);

        var retVal = new UnitConverterComposition(unitSystem, units);

        return retVal;
    }

    public static async Task<UnitConverterDensity> BuildUnitDensityConverter(
        IBestmixSharedBusinessServices businessServices,
        int? overrideUnitSystemId = null)
    {
        overrideUnitSystemId = GetUnitSystemId(businessServices, overrideUnitSystemId);
        var (units, unitSystem) = await CacheGeneral(businessServices, overrideUnitSystemId.Value);

        var retVal = new UnitConverterDensity(unitSystem, units);

        return retVal;
    }

    public static async Task<UnitConverterVolume> BuildUnitVolumeConverter(
        IBestmixSharedBusinessServices businessServices,
        int? overrideUnitSystemId = null)
    {
        overrideUnitSystemId = GetUnitSystemId(businessServices, overrideUnitSystemId);
        var (units, unitSystem) = await CacheGeneral(businessServices, overrideUnitSystemId.Value);

        var retVal = new UnitConverterVolume(unitSystem, units);

        return retVal;
    }

    /// <summary>
    /// The consumption weight unit is resolved separately from the unit system, so either override
    /// can be given without the other.
    /// </summary>
    public static async Task<UnitConverterConsumption> BuildUnitConsumptionConverter(
        IBestmixSharedBusinessServices businessServices,
        int? overrideConsumptionWeightUnitId = null,
        int? overrideUnitSystemId = null)
    {
        overrideUnitSystemId = GetUnitSystemId(businessServices, overrideUnitSystemId);
        var (units, unitSystem) = await CacheGeneral(businessServices, overrideUnitSystemId.Value);

        // An explicit weight unit wins. Otherwise a new WorkingDataSet built on
        // businessServices.Context supplies one. Either way the int? is passed on without a null
        // check.
        int? workingConsumptionUnit = overrideConsumptionWeightUnitId
            ?? new WorkingDataSet(businessServices.Context).ConsumptionWeightUnitId;

        var retVal = new UnitConverterConsumption(unitSystem, workingConsumptionUnit, units);

        return retVal;
    }

    public static async Task<UnitConverter> BuildUnitConverter(
        IBestmixSharedBusinessServices businessServices,
        int? overrideUnitSystemId = null)
    {
        overrideUnitSystemId = GetUnitSystemId(businessServices, overrideUnitSystemId);
        var (units, unitSystem) = await CacheGeneral(businessServices, overrideUnitSystemId.Value);

        var retVal = new UnitConverter(unitSystem, units);

        return retVal;
    }

    public static async Task<UnitConverterPrice> BuildUnitPriceConverter(
        IBestmixSharedBusinessServices businessServices,
        int? overrideUnitSystemId = null,
        int? overrideCurrencyId = null,
        int? overridePriceweightUnitId = null)
    {
        overrideUnitSystemId = GetUnitSystemId(businessServices, overrideUnitSystemId);
        var (units, unitSystem) = await CacheGeneral(businessServices, overrideUnitSystemId.Value);

        WorkingDataSet workingDataSet = businessServices.WorkingDataSet;
        // Currency falls back in two steps: override, then the working data set, then the unit
        // system's base currency. For example, with no override and a null working currency, the
        // result is BaseUnitCurrencyId, read after CacheGeneral has called SetBaseUnits.
        if (overrideCurrencyId == null)
        {
            overrideCurrencyId = workingDataSet.CurrencyId;
            if (overrideCurrencyId == null)
            {
                overrideCurrencyId = unitSystem.BaseUnitCurrencyId;
            }
        }

        // Uses the same chain for the price weight unit: override, then the working data set's
        // PriceWeightUnitId, then the unit system's BaseUnitWeightId.
        if (overridePriceweightUnitId == null)
        {
            overridePriceweightUnitId = workingDataSet.PriceWeightUnitId;
            if (overridePriceweightUnitId == null)
            {
                overridePriceweightUnitId = unitSystem.BaseUnitWeightId;
            }
        }

        // Unlike the other builders, this converter receives no unit system, only the units and
        // the two resolved ids.
        var retVal = new UnitConverterPrice(units, overrideCurrencyId.Value, overridePriceweightUnitId.Value);

        return retVal;
    }

    public static async Task<UnitConverterWeightOrVolumeOrOther> BuildUnitWeightOrVolumeOrOtherConverter(
        IBestmixSharedBusinessServices businessServices, int? overrideUnitSystemId = null)
    {
        overrideUnitSystemId = GetUnitSystemId(businessServices, overrideUnitSystemId);
        var (units, unitSystem) = await CacheGeneral(businessServices, overrideUnitSystemId.Value);

        var retVal = new UnitConverterWeightOrVolumeOrOther(unitSystem, units);

        return retVal;
    }

    /// <summary>
    /// Awaits caching of the full unit list, then caching of only the requested unit system. Each
    /// list is read back from the cache after it loads.
    /// </summary>
    private static async Task<(IEnumerable<IUnit>, IUnitSystem)> CacheGeneral(
        IBestmixSharedBusinessServices businessServices, int unitSystemId)
    {
        await businessServices.ListObjectCache.CacheListObjects<ListUnit>();
        var units = businessServices.ListObjectCache.Get<ListUnit>();

        await businessServices.ListObjectCache.CacheListObjects<ListUnitSystem>(new List<int> { unitSystemId });
        var unitSystem = businessServices.ListObjectCache.Get<ListUnitSystem>(unitSystemId);

        // SetBaseUnits runs on the fetched unit system before any converter gets it. The price
        // builder's base-currency and base-weight fallbacks read that system after this call.
        unitSystem.SetBaseUnits(businessServices.ApplicationSettings);

        return (units, unitSystem);
    }
}
