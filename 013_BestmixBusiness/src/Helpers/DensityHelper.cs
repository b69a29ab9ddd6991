/*
 * Moves densities between the stored base unit and the working data set's unit system.
 * VisualizeDensity fills VisualDensity from Density, and SetDensity does the reverse. For
 * IHasDensityOnTop entities both methods also copy the visual value and the data set's density
 * unit id into VisualDensityOnTop. The converter is either passed in or built on first use, then
 * kept for the helper's lifetime.
 */
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Business.Helpers;

public class DensityHelper
{
    private readonly IBestmixSharedBusinessServices _businessServices;
    private UnitConverterDensity? _unitConverterDensityCalculator;

    public DensityHelper(IBestmixSharedBusinessServices businessServices, UnitConverterDensity unitSystemDensityCalculator)
    {
        _businessServices = businessServices;
        _unitConverterDensityCalculator = unitSystemDensityCalculator;
    }

    /// <summary>
    /// Leaves the converter null so that SetUnitConverterDensityCalculatorIfNeeded builds it from
    /// the business services on the first conversion.
    /// </summary>
    public DensityHelper(IBestmixSharedBusinessServices businessServices)
        : this(businessServices, null!)
    {

    }

    public async Task VisualizeDensity(IHasDensity entity)
    {
        await VisualizeDensity([entity]);
    }

    public async Task VisualizeDensity<T>(List<T> entitiesWithDensity) where T : IHasDensity
    {
        // Copies the typed list into a new List<IHasDensity> so the overload below can take
        // entities of any IHasDensity type.
        await VisualizeDensity(entitiesWithDensity.Cast<IHasDensity>().ToList());
    }

    public async Task VisualizeDensity(List<IHasDensity> entities)
    {
        // Must run before the loop, which dereferences the converter with the null-forgiving
        // operator.
        await SetUnitConverterDensityCalculatorIfNeeded();
        var ds = _businessServices.WorkingDataSet;
        foreach (var entity in entities)
        {
            double? densityVisualValue = GetDensity(entity);

            entity.VisualDensity = _unitConverterDensityCalculator!.ConvertValueFromBaseToUnitSystem(densityVisualValue).ApplyWithTolerance();

            if (entity is IHasDensityOnTop entityWithDensity)
            {
                entityWithDensity.VisualDensityOnTop.VisualValue = entityWithDensity.VisualDensity;
                entityWithDensity.VisualDensityOnTop.UnitId = ds.UnitSystem.DensityUnitId;
            }
        }
    }

    private async Task SetUnitConverterDensityCalculatorIfNeeded()
    {
        if (_unitConverterDensityCalculator is null)
        {
            var calculator = await UnitConverterFactory.BuildUnitDensityConverter(_businessServices);
            _unitConverterDensityCalculator = calculator;
        }
    }

    public static double? GetDensity(IHasDensity entity) => entity.Density;

    public async Task SetDensity(IHasDensity entity, double? visualDensity)
    {
        // VisualDensity keeps the value exactly as given, while Density receives the converted
        // base value; a null input is passed to the converter unchanged.
        entity.VisualDensity = visualDensity;
        await SetUnitConverterDensityCalculatorIfNeeded();
        entity.Density = _unitConverterDensityCalculator!.ConvertValueFromUnitSystemToBase(visualDensity);
        if (entity is IHasDensityOnTop entityWithDensity)
        {
            entityWithDensity.VisualDensityOnTop.VisualValue = visualDensity;
            var ds = _businessServices.WorkingDataSet;
            entityWithDensity.VisualDensityOnTop.UnitId = ds.UnitSystem.DensityUnitId;
        }
    }

}
