/*
 * Holds per-animal-type nutrient values and gives out the next free instance number for an animal
 * type and nutrient pair. This lets several entries for the same pair have different domain keys.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    public class PerSelectedAnimalTypeValueCollection : BlobValueCollection<PerSelectedAnimalTypeValue>
    {
        #region Constructor

        public PerSelectedAnimalTypeValueCollection()
        {
            
        }

        public PerSelectedAnimalTypeValueCollection(IEnumerable<PerSelectedAnimalTypeValue> content)
        {
            base.AddRange(content);
        }

        #endregion

        #region Methods

        public int GetNextAnimalTypeNutrientInstance(int animalTypeId, int nutrientId)
        {
            // With no entry for the pair, the first instance is 0. Otherwise the result is one
            // above the highest number in use, so instances 0 and 2 give 3, and gaps are not
            // reused.
            if (this.Any(x => x.AnimalTypeId == animalTypeId && x.NutrientId == nutrientId) == false)
            {
                return 0;
            }

            return this.Where(x => x.AnimalTypeId == animalTypeId && x.NutrientId == nutrientId)
                .Select(x => x.AnimalTypeNutrientInstance).Max() + 1;
        }

        #endregion
    }
}
