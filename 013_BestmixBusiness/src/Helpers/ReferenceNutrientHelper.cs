/*
 * Produces display values of reference nutrients by converting the stored base value with a unit
 * nutrient converter built from the shared business services. An entity without a
 * ReferenceNutrientId keeps its raw value. The single-entity overload wraps the list overload,
 * while VisualizeReferenceNutrientValue writes results back onto the entities instead of returning
 * them.
 */
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.DomainObjectInterfaces;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers;

public class ReferenceNutrientHelper
{
    private readonly IBestmixSharedBusinessServices _businessServices;

    public ReferenceNutrientHelper(
        IBestmixSharedBusinessServices businessServices)
    {
        _businessServices = businessServices;
    }

    public async Task<double?> CalculateVisualReferenceNutrientValue(IHasReferenceNutrient hasReferenceNutrient)
    {
        // The lookup uses the same object that was passed in. It yields null if that key is
        // missing.
        if ((await CalculateVisualReferenceNutrientValue([hasReferenceNutrient])).TryGetValue(hasReferenceNutrient, out var value))
        {
            return value;
        }

        return null;
    }

    public async Task<Dictionary<IHasReferenceNutrient, double?>> CalculateVisualReferenceNutrientValue(List<IHasReferenceNutrient> entities)
    {
        var result = new Dictionary<IHasReferenceNutrient, double?>();
        
        // The converter is built once, before the loop, even for an empty list.
        var unitSystemNutrientConverter = await UnitConverterFactory.BuildUnitNutrientConverter(_businessServices);

        foreach (var entity in entities)
        {
            if (!entity.ReferenceNutrientId.HasValue)
            {
                // Dictionary.Add throws if the same entity appears twice in the list.
                result.Add(entity, entity.ReferenceNutrientValue);
                continue;                
            }

            result.Add(entity, unitSystemNutrientConverter.ConvertValueFromBaseToUnitSystemWeightBase(entity.ReferenceNutrientValue, entity.ReferenceNutrientId.Value, false));
        }

        return result;
    }

    public async Task VisualizeReferenceNutrientValue(List<IHasReferenceNutrient> entities)
    {
        foreach (var entity in entities)
        {
            if (!entity.ReferenceNutrientId.HasValue)
            {
                entity.VisualReferenceNutrientValue = entity.ReferenceNutrientValue;
                continue;
            }

            // The converter is built only for entities that have a nutrient id, so a list without
            // any ids never builds one.
            var unitSystemNutrientConverter = await UnitConverterFactory.BuildUnitNutrientConverter(_businessServices);
            entity.VisualReferenceNutrientValue = unitSystemNutrientConverter.ConvertValueFromBaseToUnitSystemWeightBase(entity.ReferenceNutrientValue, entity.ReferenceNutrientId.Value, false);
        }
    }
}
