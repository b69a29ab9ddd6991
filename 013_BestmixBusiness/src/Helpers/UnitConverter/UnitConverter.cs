using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Business.Helpers.UnitConverter;

public class UnitConverter : UnitConverterBase
{
    public UnitConverter(IEnumerable<IUnit> units) : base(units)
    {
    }

    public UnitConverter(IUnitSystem unitSystem, IEnumerable<IUnit> units) : base(unitSystem, units)
    {
    }

    /// <summary>
    /// Converts value from base unit to unit
    /// </summary>
    /// <param name="value"></param>
    /// <param name="toUnitId">Unit Id to convert to</param>
    /// <param name="inverse">By default false; If true, do an inverse conversion: from toUnitId to base unit</param>
    /// <returns></returns>
    public double? ConvertValueFromBaseToUnit(double? value, int? toUnitId, bool inverse = false)
    {
        // With inverse true the direction is swapped: from toUnitId to base.
        return inverse
        ? ConvertFromUnitToUnit(value, toUnitId, null)
        : ConvertFromUnitToUnit(value, null, toUnitId);
    }

    /// <summary>
    /// Converts value from unit to base unit
    /// </summary>
    /// <param name="value"></param>
    /// <param name="fromUnitId">Unit Id to convert from</param>
    /// <param name="inverse">By default false; If true, do an inverse conversion: from base unit to fromUnitId</param>
    /// <returns></returns>
    public double? ConvertValueFromUnitToBase(double? value, int? fromUnitId, bool inverse = false)
    {
        // With inverse true the direction is swapped: from base to fromUnitId.
        return inverse
        ? ConvertFromUnitToUnit(value, null, fromUnitId)
        : ConvertFromUnitToUnit(value, fromUnitId, null);
    }

    /// <summary>
    /// Converts value from unit to unit
    /// </summary>
    /// <param name="value"></param>
    /// <param name="fromUnitId">Unit Id to convert from</param>
    /// <param name="toUnitId">Unit to convert to</param>
    /// <returns></returns>
    public double? ConvertValueFromUnitToUnit(double? value, int? fromUnitId, int? toUnitId)
    {
        return ConvertFromUnitToUnit(value, fromUnitId, toUnitId);
    }
}
