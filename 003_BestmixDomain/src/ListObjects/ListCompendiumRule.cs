using System;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.ListObjects
{
    /// <summary>
    /// List entry for a compendium rule. It holds multilingual text filters for animal species, use
    /// level and feed type that recipes should include.
    /// </summary>
    [Serializable]
    public class ListCompendiumRule : ListObjectWithCodeDescFolder<CompendiumRule>
    {
        /// <summary>
        /// Key value for addressing the ListObject. From OverwritableObject. Returns a string concatenation of Code.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code);

        /// <summary>
        /// Key value for addressing privileges to one ListObject. From OverwritableObject. Returns FolderId.
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId);

        /// <summary>
        /// The setters below use object.Equals, so two DTOs count as equal only if
        /// MultiLanguageTextDto overrides Equals or they are the same instance. Two nulls also
        /// compare equal, so clearing an already-null value raises nothing.
        /// </summary>
        private MultiLanguageTextDto animalSpecies;
        /// <summary>
        ///  Animal species that should be included in recipes
        /// </summary>
        public MultiLanguageTextDto AnimalSpecies
        {
            get => animalSpecies;
            set
            {
                if (Equals(animalSpecies, value)) return;
                animalSpecies = value;
                NotifyOfPropertyChange("AnimalSpecies");
            }
        }

        private MultiLanguageTextDto useLevel;
        /// <summary>
        ///  Use levels that should be included in recipes
        /// </summary>
        public MultiLanguageTextDto UseLevel
        {
            get => useLevel;
            set
            {
                if (Equals(useLevel, value)) return;
                useLevel = value;
                NotifyOfPropertyChange("UseLevel");
            }
        }

        private MultiLanguageTextDto feedType;
        /// <summary>
        ///  Feed types that should be included in recipes.
        /// </summary>
        public MultiLanguageTextDto FeedType
        {
            get => feedType;
            set
            {
                if (Equals(feedType, value)) return;
                feedType = value;
                NotifyOfPropertyChange("FeedType");
            }
        }
    }
}
