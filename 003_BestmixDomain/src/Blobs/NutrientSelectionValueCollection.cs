/*
 * Holds the nutrient selection values, each with a nutrient id, a Sequence, a set of animal type
 * ids and flags for which value types are selected. The client calls filter these values by animal
 * type, may drop nutrients whose ListObject is BlockedBySecurity, and return nutrient ids or
 * sequence ids ordered by Sequence. Sequence ids come from
 * NutrientSequenceHelper.CalculateSequenceId for one nutrient and one value type. The
 * IHasCustomBlobReferences part reports which nutrients and animal types the collection points to,
 * and removes them when one of those entities goes away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;

namespace Bestmix.Domain.Blobs
{
    public class NutrientSelectionValueCollection : BlobValueCollection<NutrientSelectionValue>, IHasCustomBlobReferences
    {
        public NutrientSelectionValueCollection()
        {
        }

        /// <summary>
        /// Fills the collection through AddRange, so the items are added in the order the
        /// enumerable gives them.
        /// </summary>
        public NutrientSelectionValueCollection(IEnumerable<NutrientSelectionValue> content) : base()
        {
            AddRange(content);
        }


        #region Client calls

        /// <summary>
        /// animalTypeId is passed to Contains as it is, with no special branch, so null does not
        /// mean every animal type. The security filter applies only when excludeBlockedBySecurity
        /// is true.
        /// </summary>
        public List<int> GetNutrientSequenceForAnimalType(int? animalTypeId = null, bool excludeBlockedBySecurity = false)
        {
            return this.Where(x => x.AnimalTypeIds.Contains(animalTypeId) && (!excludeBlockedBySecurity || !((ListObject)x.Nutrient).BlockedBySecurity))
                .OrderBy(x => x.Sequence)
                .Select(x => x.NutrientId)
                .ToList();
        }

        /// <summary>
        /// Uses the same filter as GetNutrientSequenceForAnimalType but does not sort, so the ids
        /// come back in collection order.
        /// </summary>
        public List<int> GetNutrientIdsForAnimalType(int? animalTypeId, bool excludeBlockedBySecurity = false)
        {
            return this.Where(x => x.AnimalTypeIds.Contains(animalTypeId) && (!excludeBlockedBySecurity || !((ListObject)x.Nutrient).BlockedBySecurity))
                .Select(x => x.NutrientId)
                .ToList();
        }

        /// <summary>
        /// Values are sorted by Sequence before grouping, and GroupBy keeps that order inside each
        /// group, so each list is in Sequence order. Null animal type ids are skipped, so a null in
        /// animalTypeIds never gets a key. Animal types with no nutrients are left out. Example:
        /// nutrient 5 (Sequence 1, types {1}) and nutrient 7 (Sequence 2, types {1,3}), with {1,3}
        /// requested, give {1:[5,7], 3:[7]}.
        /// </summary>
        public Dictionary<int?, List<int>> GetNutrientSequenceForAnimalTypesByAnimalTypeId(HashSet<int?> animalTypeIds, bool excludeBlockedBySecurity = false)
        {
            return this.Where(x => !excludeBlockedBySecurity || !((ListObject)x.Nutrient).BlockedBySecurity)
                .OrderBy(x => x.Sequence)
                .SelectMany(n => n.AnimalTypeIds.Where(y => y.HasValue), (n, animalTypeId) => new { animalTypeId, n.NutrientId })
                .GroupBy(x => x.animalTypeId)
                .Where(g => animalTypeIds.Contains(g.Key))
                .ToDictionary(g => g.Key, g => g.Select(x => x.NutrientId).ToList());
        }

        /// <summary>
        /// Keeps only quantitative nutrients for the animal type. No security filter is applied
        /// here.
        /// </summary>
        public List<int> GetQuantitativeNutrientSequenceForAnimalType(int? animalTypeId)
        {
            return this.Where(x => x.AnimalTypeIds.Contains(animalTypeId) && x.Nutrient.IsQuantitative)
                .OrderBy(x => x.Sequence)
                .Select(x => x.NutrientId)
                .ToList();
        }

        /// <summary>
        /// Maps NutrientId to Sequence. ToDictionary throws if two matching values share a
        /// NutrientId. The OrderBy only sets the order in which the entries are added.
        /// </summary>
        public Dictionary<int, int> GetMappedNutrientSequence(int? animalTypeId, bool excludeBlockedBySecurity = false)
        {
            return this.Where(x => x.AnimalTypeIds.Contains(animalTypeId) && (!excludeBlockedBySecurity || !((ListObject)x.Nutrient).BlockedBySecurity))
                .OrderBy(x => x.Sequence)
                .ToDictionary(x => x.NutrientId, y => y.Sequence);
        }

        /// <summary>
        /// Builds six candidates per nutrient, one per value type (absolute, on product, on dry
        /// matter, on reference, on volume, in concentrate). It keeps those whose flag is set or
        /// whose sequence id is required, and orders them by Sequence and then sequence id. Union
        /// then adds, at the end, the required ids not already in the list, with no duplicates.
        /// </summary>
        public List<int> GetNutrientSequenceForAnimalTypeWithType(int? animalTypeId, IEnumerable<int> requiredSequenceIds)
        {
            var requiredSequenceIdsHash = new HashSet<int>(requiredSequenceIds);

            var nutrients = this.ToList();

            // -1 skips the animal type filter and keeps every value. Any other id, null included,
            // filters by AnimalTypeIds.
            if (animalTypeId != -1)
                nutrients = nutrients.Where(x => x.AnimalTypeIds.Contains(animalTypeId)).ToList();

            // A required sequence id keeps its candidate even when that value type's flag is off,
            // so it takes its place by Sequence instead of being appended by the Union.
            return nutrients.Select(x => new { x.Sequence, SequenceId = NutrientSequenceHelper.CalculateSequenceId(x.NutrientId, BestmixFormulaNutrientValueType.Absolute), Selected = x.Absolute })
                .Concat(nutrients.Select(x => new { x.Sequence, SequenceId = NutrientSequenceHelper.CalculateSequenceId(x.NutrientId, BestmixFormulaNutrientValueType.OnProduct), Selected = x.OnProduct }))
                .Concat(nutrients.Select(x => new { x.Sequence, SequenceId = NutrientSequenceHelper.CalculateSequenceId(x.NutrientId, BestmixFormulaNutrientValueType.OnDM), Selected = x.OnDryMatter }))
                .Concat(nutrients.Select(x => new { x.Sequence, SequenceId = NutrientSequenceHelper.CalculateSequenceId(x.NutrientId, BestmixFormulaNutrientValueType.OnRef), Selected = x.OnReferenceNutrient }))
                .Concat(nutrients.Select(x => new { x.Sequence, SequenceId = NutrientSequenceHelper.CalculateSequenceId(x.NutrientId, BestmixFormulaNutrientValueType.OnVolume), Selected = x.OnVolume }))
                .Concat(nutrients.Select(x => new { x.Sequence, SequenceId = NutrientSequenceHelper.CalculateSequenceId(x.NutrientId, BestmixFormulaNutrientValueType.InConcentrate), Selected = x.InConcentrate }))
                .Where(x => x.Selected || requiredSequenceIdsHash.Contains(x.SequenceId))
                .OrderBy(x => x.Sequence)
                .ThenBy(x => x.SequenceId)
                .Select(x => x.SequenceId).Union(requiredSequenceIdsHash)
                .ToList();
        }

        /// <summary>
        /// Mirrors GetNutrientSequenceForAnimalTypeWithType, but the required ids and the result
        /// are both nutrient ids. The ordering still uses the sequence id of the first kept kind.
        /// </summary>
        public List<int> GetNutrientIdsForAnimalTypeWithType(int? animalTypeId, IEnumerable<int> requiredNutrientIds)
        {
            var requiredNutrientIdsHash = new HashSet<int>(requiredNutrientIds);

            var nutrients = this.ToList();

            if (animalTypeId != -1)
                nutrients = nutrients.Where(x => x.AnimalTypeIds.Contains(animalTypeId)).ToList();

            // The filter tests requiredNutrientIds against the nutrient ids, and the result is
            // nutrient ids. Union removes the repeats that arise when
            // several kinds of one nutrient are kept.
            return nutrients.Select(x => new { x.Sequence, SequenceId = NutrientSequenceHelper.CalculateSequenceId(x.NutrientId, BestmixFormulaNutrientValueType.Absolute), Selected = x.Absolute, x.NutrientId })
                .Concat(nutrients.Select(x => new { x.Sequence, SequenceId = NutrientSequenceHelper.CalculateSequenceId(x.NutrientId, BestmixFormulaNutrientValueType.OnProduct), Selected = x.OnProduct, x.NutrientId }))
                .Concat(nutrients.Select(x => new { x.Sequence, SequenceId = NutrientSequenceHelper.CalculateSequenceId(x.NutrientId, BestmixFormulaNutrientValueType.OnDM), Selected = x.OnDryMatter, x.NutrientId }))
                .Concat(nutrients.Select(x => new { x.Sequence, SequenceId = NutrientSequenceHelper.CalculateSequenceId(x.NutrientId, BestmixFormulaNutrientValueType.OnRef), Selected = x.OnReferenceNutrient, x.NutrientId }))
                .Concat(nutrients.Select(x => new { x.Sequence, SequenceId = NutrientSequenceHelper.CalculateSequenceId(x.NutrientId, BestmixFormulaNutrientValueType.OnVolume), Selected = x.OnVolume, x.NutrientId }))
                .Concat(nutrients.Select(x => new { x.Sequence, SequenceId = NutrientSequenceHelper.CalculateSequenceId(x.NutrientId, BestmixFormulaNutrientValueType.InConcentrate), Selected = x.InConcentrate, x.NutrientId }))
                .Where(x => x.Selected || requiredNutrientIdsHash.Contains(x.NutrientId))
                .OrderBy(x => x.Sequence)
                .ThenBy(x => x.SequenceId)
                .Select(x => x.NutrientId).Union(requiredNutrientIdsHash)
                .ToList();
        }

        /// <summary>
        /// Keeps only nutrients with OnProduct set, in Sequence order. Union then appends any
        /// nutrientIds not already present and removes duplicates. Neither the security flag nor
        /// the other value types are looked at.
        /// </summary>
        public List<int> GetNutrientSequenceForAnimalTypeWithTypeOnProduct(int? animalTypeId, IEnumerable<int> nutrientIds)
        {
            var nutrients = this.ToList();

            if (animalTypeId != -1)
                nutrients = nutrients.Where(x => x.AnimalTypeIds.Contains(animalTypeId)).ToList();

            return nutrients.Where(x => x.OnProduct)
                .OrderBy(x => x.Sequence)
                .Select(x => x.NutrientId).Union(nutrientIds)
                .ToList();
        }

        #endregion

        #region IHasCustomBlobReferences implementation

        /// <summary>
        /// Merges two reference sets into one: the distinct nutrient ids, and the distinct non-null
        /// animal type ids. Both are recorded under blobFieldName with SetNull as the delete
        /// action.
        /// </summary>
        public EntityBlobReferenceCollection GetCustomBlobReferences(string blobFieldName)
        {
            var blobReferences = new EntityBlobReferenceCollection();

            //fetch all AnimalTypeIds
            var animalTypes = this.SelectMany(i => i.AnimalTypeIds.Where(x => x.HasValue), (i, x) => x.Value).Distinct();

            //add blob references for all nutrients
            blobReferences.Merge(new EntityBlobReferenceCollection(
                blobFieldName,
                BestmixDomainType.Nutrient,
                this.Select(x => x.NutrientId).Distinct(),
                NorrorelForeignKeyDeleteAction.SetNull));

            // add blob references for the animal types
            blobReferences.Merge(new EntityBlobReferenceCollection(
                blobFieldName,
                BestmixDomainType.AnimalType,
                animalTypes,
                NorrorelForeignKeyDeleteAction.SetNull));

            return blobReferences;
        }

        /// <summary>
        /// Returns how many changes were made. For a nutrient, that is the number of selection
        /// values removed. For an animal type, it is the number of values whose AnimalTypeIds held
        /// the id. Any other domain type returns 0.
        /// </summary>
        public int RemoveCustomBlobReference(NorrorelDomainType domainType, int id)
        {
            var counter = 0;

            // first case -> nutrients
            if (domainType == BestmixDomainType.Nutrient)
            {
                // we remove the selection values of the nutrient since its id isn't available anymore
                var valuesToRemove = this.Where(n => n.NutrientId == id).ToList();

                // valuesToRemove was copied into a list first, so RemoveRange does not run while
                // the collection is still being queried.
                RemoveRange(valuesToRemove);

                counter += valuesToRemove.Count;
            }

            // second case -> animal types
            if (domainType == BestmixDomainType.AnimalType)
            {
                // we remove the animaltype id from the IdCollection
                foreach (var v in this.Where(x => x.AnimalTypeIds.Contains(id)))
                {
                    // Only the id is removed, so the selection value stays in the collection even
                    // if its AnimalTypeIds ends up empty.
                    v.AnimalTypeIds.Remove(id);
                    counter++;
                }
            }

            return counter;
        }

        #endregion
    }
}
