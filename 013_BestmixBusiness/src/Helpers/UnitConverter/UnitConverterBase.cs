using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Business.Helpers.UnitConverter;

public abstract class UnitConverterBase
{
    internal readonly IUnitSystem? _unitSystem;
    private readonly int? _weightBaseForAnalysisUnitId;

    protected readonly Dictionary<int, IUnit> UnitMap;

    public IUnitSystem? UnitSystem => _unitSystem;

    protected UnitConverterBase(IEnumerable<IUnit> units)
    {
        // Duplicate unit ids throw here.
        UnitMap = units.ToDictionary(x => x.Id);
    }

    protected UnitConverterBase(IUnitSystem? unitSystem, IEnumerable<IUnit> units)
    {
        _unitSystem = unitSystem;
        UnitMap = units.ToDictionary(x => x.Id);
        // Only this constructor sets the analysis weight base, so per-analysis-unit conversions
        // need a unit system.
        _weightBaseForAnalysisUnitId = _unitSystem?.WeightBaseForAnalysisUnitId;
    }

    /// <summary>
    /// Converts the unit from base used in database to the specified unitSystem specified in the constructor of the
    /// class if a UnitSystem was specified.
    /// </summary>
    /// <param name="value"></param>
    /// <param name="unitId"></param>
    /// <param name="perBaseForAnalysisUnit"></param>
    /// <returns></returns>
    protected double? ConvertValueFromBaseToUnitSystem(double? value, int? unitId, bool perBaseForAnalysisUnit = false)
    {
        // Null and zero are returned unchanged.
        if (value.HasValue && value != 0)
        {
            value = ConvertFromUnitToUnit(value, null, unitId);

            if (perBaseForAnalysisUnit)
                value = ConvertFromUnitToUnit(value, _weightBaseForAnalysisUnitId, null, unitId);
        }

        return value;
    }

    /// <summary>
    /// Converts the unit from the unitSystem specified in the constructor of the class if a UnitSystem was specified to the base used in database.
    /// </summary>
    /// <param name="value"></param>
    /// <param name="unitId"></param>
    /// <param name="perBaseForAnalysisUnit"></param>
    /// <returns></returns>
    public double? ConvertValueFromUnitSystemToBase(double? value, int? unitId, bool perBaseForAnalysisUnit = false)
    {
        if (value.HasValue && value != 0)
        {
            value = ConvertFromUnitToUnit(value, unitId, null);
            if (perBaseForAnalysisUnit)
                value = ConvertFromUnitToUnit(value, null, _weightBaseForAnalysisUnitId, unitId);
        }

        return value;
    }

    /// <summary>
    /// Converts the value from a unit with unitIdFrom to a unit with unitIdTo
    /// </summary>
    /// <param name="value"></param>
    /// <param name="unitIdFrom"></param>
    /// <param name="unitIdTo"></param>
    /// <returns></returns>
    public double? ConvertFromUnitToUnit(double? value, int? unitIdFrom, int? unitIdTo, int? unitIdWeightBase = null)
    {
        // ReSharper disable once CompareOfFloatsByEqualityOperator
        if (value.HasValue && value != 0 && unitIdTo != unitIdFrom)
        {
            // When the weight-base unit does not use a weight base, the value is returned
            // unconverted.
            if (unitIdWeightBase != null && unitIdWeightBase != 0 && !UnitMap[unitIdWeightBase.Value].UseWeightBase)
            {
                return value;
            }

            IUnit? unitFrom = null;
            IUnit? unitTo = null;
            if (unitIdFrom.HasValue && unitIdFrom != 0)
            {
                unitFrom = UnitMap[unitIdFrom!.Value];
            }

            if (unitIdTo.HasValue && unitIdTo != 0)
            {
                unitTo = UnitMap[unitIdTo!.Value];
            }

            if (unitFrom is not null && unitTo is not null)
            {
                // Both units must share a unit type; otherwise the conversion fails.
                Ensure.That(
                            unitFrom.UnitTypeName == unitTo.UnitTypeName,
                            $"UnitConverter.ConvertFromUnitToUnit: from unit type and to unit type are different unit types: {unitFrom.Code} ({unitFrom.DomainSubTypeName}) - {unitTo.Code} ({unitTo.DomainSubTypeName})"
                           );
            }

            if (unitFrom is not null)
            {
                value /= unitFrom.Factor;
            }

            if (unitTo is not null)
            {
                value *= unitTo.Factor;
            }
        }

        return value;
    }

    /// <summary>
    /// Converts value from a volume unit to a weight unit using the density to calculate the relation
    /// between volume and weight
    /// </summary>
    /// <param name="value"></param>
    /// <param name="unitIdFrom"></param>
    /// <param name="unitIdTo"></param>
    /// <param name="density"></param>
    /// <returns></returns>
    public double? ConvertFromVolumeUnitToWeightUnit(double? value, int unitIdFrom, int unitIdTo, double density)
    {
        // ReSharper disable once CompareOfFloatsByEqualityOperator
        if (value.HasValue && value != 0 && unitIdTo != unitIdFrom)
        {
            IUnit? unitFrom = null;
            IUnit? unitTo = null;

            if (unitIdFrom != 0)
            {
                unitFrom = UnitMap[unitIdFrom];
            }

            if (unitIdTo != 0)
            {
                unitTo = UnitMap[unitIdTo];
            }

            if (unitFrom is not null)
            {
                Ensure.That(
                            unitFrom.UnitTypeName == BestmixUnitType.VolumeUnit.Name,
                            $"UnitConverter.ConvertFromVolumeUnitToWeightUnit: from unit type in different than volume. Current unit: {unitFrom.Code} ({unitFrom.UnitTypeName}))"
                           );
            }

            if (unitTo is not null)
            {
                Ensure.That(
                            unitTo.UnitTypeName == BestmixUnitType.WeightUnit.Name,
                            $"UnitConverter.ConvertFromVolumeUnitToWeightUnit: from unit type in different than weight. Current unit: {unitTo.Code} ({unitTo.UnitTypeName}))"
                           );
            }

            value = ConvertFromUnitToUnit(value, unitIdFrom, null) * density;
            return ConvertFromUnitToUnit(value, null, unitIdTo);
        }

        return value;
    }
}
