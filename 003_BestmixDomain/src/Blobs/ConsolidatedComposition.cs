/*
 * A serializable blob that holds a collection of consolidated composition values and a flag for
 * blocked sub-recipes. It reports how many values it holds through IHasNumberOfElements.
 */
using System;
using System.Linq;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    [Serializable]
    public class ConsolidatedComposition : BlobObject, IHasNumberOfElements
    {
        private bool containsBlockedSubRecipes;
        [DatabaseField()]
        [JsonProperty()]
        public bool ContainsBlockedSubRecipes
        {
            get => containsBlockedSubRecipes;
            set
            {
                if (containsBlockedSubRecipes == value) return;
                containsBlockedSubRecipes = value;
                NotifyOfPropertyChange("ContainsBlockedSubRecipes");
            }
        }
        private ConsolidatedCompositionValueCollection values;
        [DatabaseField()]
        [JsonProperty()]
        public ConsolidatedCompositionValueCollection Values
        {
            get => values;
            set
            {
                // Static Equals compares references unless the collection type overrides Equals,
                // so assigning the same instance again raises nothing.
                if (Equals(values, value)) return;
                values = value;
                NotifyOfPropertyChange("Values");
            }
        }

        public ConsolidatedComposition() { }

        /// <summary>
        /// A null Values gives 0 instead of throwing; otherwise LINQ Count() returns the number of
        /// entries, so three values give 3.
        /// </summary>
        public int GetNumberOfElements() => Values?.Count() ?? 0;
    }
}
