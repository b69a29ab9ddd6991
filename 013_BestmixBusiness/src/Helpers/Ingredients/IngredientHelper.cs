/*
 * Copies an ingredient's coefficient values from its coefficient set, or from a new empty set when
 * it has none. Before copying, the set is topped up with missing coefficients and recalculated.
 * The ingredient gets fresh CoefficientValue objects, so it holds no value instances of the cached
 * set.
 */
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers.CoefficientSets;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers.Ingredients
{
    public class IngredientHelper
    {
        private readonly IBestmixSharedBusinessServices _services;

        public IngredientHelper(IBestmixSharedBusinessServices services)
        {
            _services = services;
        }

        public async Task SetIngredientCoefficientSet(Ingredient entity)
        {
            // With no coefficient set id, an empty set is used so the add and recalculate steps
            // below still run on it.
            var coefficientSet = entity.CoefficientSetId == null
                ? new CoefficientSet()
                : await _services.DomainObjectCache.Cache<CoefficientSet>((int)entity.CoefficientSetId, true);

            var coefficientSetHelper = new CoefficientSetHelper(_services);

            await coefficientSetHelper.AddMissingCoefficientsToCoefficientSet(coefficientSet);
            await coefficientSetHelper.RecalculateCoefficientValues(coefficientSet);

            // The list is replaced, not merged, so any earlier values on the entity are dropped.
            entity.CoefficientValues = new CoefficientValueCollection();
            entity.CoefficientValues.AddRange(coefficientSet.CoefficientValues.Select(x => new CoefficientValue()
            {
                CoefficientId = x.CoefficientId,
                Value = x.Value,
                VisualValue = x.VisualValue
            }));

            entity.CoefficientValuesSet = true;
        }
    }
}
