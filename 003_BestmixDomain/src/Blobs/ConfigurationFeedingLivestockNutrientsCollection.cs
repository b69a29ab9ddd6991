using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Blobs
{
    /// <summary>
    /// Stores all the Business objects that are involved to build the association for FeedingLivestockNutrients for a configuration.
    /// <para>For example, we store all selected Nutrients for FeedingLivestock.</para>
    /// </summary>
    public class ConfigurationFeedingLivestockNutrientsCollection : BlobValueCollection<FeedingLivestockNutrient>
    {
        /// <summary>
        /// Retrieves the Norrorel.Framework.NorrorelEnums.DomainType value that the collection covers.
        /// </summary>
        public NorrorelDomainType DomainType => NorrorelDomainType.GetByName("Nutrient");

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationFeedingLivestockNutrientsCollection"/> class.
        /// </summary>
        public ConfigurationFeedingLivestockNutrientsCollection()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationFeedingLivestockNutrientsCollection"/> class.
        /// </summary>
        /// <param name="content"></param>
        public ConfigurationFeedingLivestockNutrientsCollection(IEnumerable<FeedingLivestockNutrient> content)
        {
            // Items are added in the order given; WithoutEmpty relies on this constructor to build
            // its filtered copy.
            AddRange(content);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets a new copy of this collection without any items that have 0 or below as an Id.
        /// </summary>
        public override BlobValueCollection<FeedingLivestockNutrient> WithoutEmpty()
            => new ConfigurationFeedingLivestockNutrientsCollection(this.Where(x => x.NutrientId > 0));

        #endregion
    }
}
