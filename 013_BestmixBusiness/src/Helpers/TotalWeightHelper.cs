/*
 * Fills each entity's displayed total weight by converting its stored base-unit total weight into
 * the unit system. Where no total weight is stored, it clears the displayed value instead.
 */
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Business.Helpers;

public class TotalWeightHelper
{
    private readonly IBestmixSharedBusinessServices _businessServices;

    public TotalWeightHelper(IBestmixSharedBusinessServices businessServices)
    {
        _businessServices = businessServices;
    }

    public async Task VisualizeTotalWeight(IEnumerable<IHasTotalWeight> entities)
    {
        UnitConverterComposition? unitConverter = null;
        foreach (var entity in entities)
        {
            if (entity.TotalWeight == null)
            {
                entity.VisualTotalWeight = null;
                continue;
            }
            // The converter is built lazily, at most once per call and only when an entity has a
            // weight, so a list without weights never builds it.
            unitConverter ??= await UnitConverterFactory.BuildUnitCompositionConverter(_businessServices);
            entity.VisualTotalWeight = unitConverter.ConvertValueFromBaseToUnitSystem(entity.TotalWeight);
        }
    }
}
