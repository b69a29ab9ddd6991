/*
 * Returns the nutrient sequence that an optional nutrient selection table defines for an animal
 * type, loading the table through the shared domain object cache. Without a table id, or when the
 * cache yields no table, the result is null.
 */
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.DomainObjects;
using Norrorel.Framework.Extensions;

namespace Bestmix.Business.Helpers.NutrientSelectionTables
{
    public class NutrientSelectionHelper
    {
        private readonly IBestmixSharedBusinessServices _sharedBusinessServices;

        public NutrientSelectionHelper(IBestmixSharedBusinessServices sharedBusinessServices)
        {
            _sharedBusinessServices = sharedBusinessServices;
        }

        public async Task<List<int>?> GetNutrientSelection(int? nutrientSelectionTableId, int? animalTypeId)
        {
            if (nutrientSelectionTableId != null)
            {
                var nutrientSelectionTable = await _sharedBusinessServices.DomainObjectCache.Cache<NutrientSelectionTable>(nutrientSelectionTableId.Value, false);
                return nutrientSelectionTable?.NutrientSelectionValues.GetNutrientSequenceForAnimalType(animalTypeId, false);
            }
            return null;
        }
    }
}
