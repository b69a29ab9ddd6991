/*
 * Caches multiblend material data for one run, mostly keyed by dimension id. It holds material
 * entries per material typed id, participating main recipe ids, parent include typed ids per
 * material, a site id per formula typed id, and material availability grouped under a
 * (MultiblendAvailabilities, bool) key. Every dictionary is created empty in the constructor and
 * exposed without a setter, so callers fill them in place. RecalculateMaterialsForDimensions
 * starts true, and ResetMaterialsForDimensions sets it back to true.
 * TakeFutureDimensionsIntoAccount must be assigned before it is read.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Domain.Dtos.Multiblend
{
    public class RecipeMultiblendMaterialsForDimensionCache
    {
        /// <summary>
        /// Records whether TakeFutureDimensionsIntoAccount was ever assigned, so a read before
        /// assignment can be told apart from a stored false.
        /// </summary>
        private bool _takeFutureDimensionsIntoAccountSet;
        private bool _takeFutureDimensionsIntoAccount;

        public RecipeMultiblendMaterialsForDimensionCache()
        {
            // Starts true so the first use computes material data. Caching for included formulas
            // starts off.
            RecalculateMaterialsForDimensions = true;
            CacheMaterialDataForIncludedFormulas = false;

            RecipesAndSitesByMaterialTypedIdByDimensionId = new Dictionary<int, Dictionary<NorrorelTypedId, RecipeMultiblendMaterialForDimension>>();
            MainRecipeIdsThatParticipateByDimensionId = new Dictionary<int, HashSet<int>>();
            ParentIncludeTypedIdsByMaterialTypedIdByDimensionId = new Dictionary<int, Dictionary<NorrorelTypedId, HashSet<NorrorelTypedId>>>();
            SiteIdByFormulaTypedId = new Dictionary<NorrorelTypedId, int>();

            AvailabilityByMaterialTypedIdBySiteIdByDimensionIdByUsage = new Dictionary<(MultiblendAvailabilities, bool), Dictionary<int, Dictionary<int, Dictionary<NorrorelTypedId, BestmixMaterialAvailability>>>>();
        }

        public bool RecalculateMaterialsForDimensions { get; set; }

        public bool TakeFutureDimensionsIntoAccount
        {
            get
            {
                // Throws instead of returning the default false, so a caller that reads before
                // setting fails at once.
                if (!_takeFutureDimensionsIntoAccountSet)
                {
                    throw new Exception("Accessing " + nameof(TakeFutureDimensionsIntoAccount) + " before it is set");
                }

                return _takeFutureDimensionsIntoAccount;
            }
            set
            {
                _takeFutureDimensionsIntoAccount = value;
                _takeFutureDimensionsIntoAccountSet = true;
            }
        }

        public bool CacheMaterialDataForIncludedFormulas { get; set; }

        public Dictionary<int, Dictionary<NorrorelTypedId, RecipeMultiblendMaterialForDimension>> RecipesAndSitesByMaterialTypedIdByDimensionId { get; }

        public Dictionary<int, HashSet<int>> MainRecipeIdsThatParticipateByDimensionId { get; }

        public Dictionary<int, Dictionary<NorrorelTypedId, HashSet<NorrorelTypedId>>> ParentIncludeTypedIdsByMaterialTypedIdByDimensionId { get; }

        public Dictionary<NorrorelTypedId, int> SiteIdByFormulaTypedId { get; }

        /// <summary>
        /// Each dictionary name lists its keys innermost first. Here the outermost key is the usage
        /// tuple, then dimension id, then site id, then material typed id.
        /// </summary>
        public Dictionary<(MultiblendAvailabilities, bool), Dictionary<int, Dictionary<int, Dictionary<NorrorelTypedId, BestmixMaterialAvailability>>>> AvailabilityByMaterialTypedIdBySiteIdByDimensionIdByUsage { get; }

        /// <summary>
        /// Empties only the per-dimension material entries and marks them for recalculation. The
        /// other dictionaries and the future-dimensions flag keep their contents.
        /// </summary>
        public void ResetMaterialsForDimensions()
        {
            RecalculateMaterialsForDimensions = true;
            RecipesAndSitesByMaterialTypedIdByDimensionId.Clear();
        }
    }
}
