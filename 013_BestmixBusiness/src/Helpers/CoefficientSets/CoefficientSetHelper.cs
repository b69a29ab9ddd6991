/*
 * Maintains a coefficient set's values by adding an entry for every known coefficient and
 * recomputing display values through a unit converter.
 */
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Business.Helpers.CoefficientSets;

public class CoefficientSetHelper(IBestmixSharedBusinessServices services)
{
    public async Task AddMissingCoefficientsToCoefficientSet(CoefficientSet entity)
    {
        var allCoefficients = (await services.DomainObjectCache.Cache<Coefficient>()).ToList();

        // Locking the entity serializes callers that lock the same set while its values are
        // extended and replaced.
        lock (entity)
        {
            var coefficientIdSet = new HashSet<int>(entity.CoefficientValues.ToList().Select(x => x.CoefficientId));

            foreach (var coefficient in allCoefficients)
            {
                if (!coefficientIdSet.Contains(coefficient.Id))
                {
                    coefficientIdSet.Add(coefficient.Id);
                    // New entries carry only the coefficient id, and the hash set keeps each id to
                    // one entry.
                    entity.CoefficientValues.Add(new CoefficientValue { CoefficientId = coefficient.Id });
                }
            }

            // The collection is rebuilt in coefficient id order, so added entries do not stay at
            // the end.
            entity.CoefficientValues = new CoefficientValueCollection(entity.CoefficientValues.OrderBy(x => x.CoefficientId));
        }
    }

    public async Task RecalculateCoefficientValues(CoefficientSet entity)
    {
        var converter = await Calculation.UnitConverterFactory.BuildUnitCoefficientConverter(services);

        foreach (var value in entity.CoefficientValues)
        {
            // Value stays in the base unit; only VisualValue is converted for display.
            value.VisualValue = converter.ConvertValueFromBaseToUnitSystem(value.Value, value.CoefficientId, true);
        }
    }
}
