using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Blobs
{
    /// <summary>
    /// Stores all the Business objects that are involved to build the association for FeedingLivestockParameters for a configuration.
    /// <para>For example, we store all selected Parameters for FeedingLivestock.</para>
    /// </summary>
    public class ConfigurationFeedingLivestockParametersCollection : BlobValueCollection<FeedingLivestockParameter>
    {
        /// <summary>
        /// Retrieves the Norrorel.Framework.NorrorelEnums.DomainType value that the collection covers.
        /// </summary>
        public NorrorelDomainType DomainType => NorrorelDomainType.GetByName("Parameter");

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationFeedingLivestockParametersCollection"/> class.
        /// </summary>
        public ConfigurationFeedingLivestockParametersCollection()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationFeedingLivestockParametersCollection"/> class.
        /// </summary>
        /// <param name="content"></param>
        public ConfigurationFeedingLivestockParametersCollection(IEnumerable<FeedingLivestockParameter> content)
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
        public override BlobValueCollection<FeedingLivestockParameter> WithoutEmpty()
            => new ConfigurationFeedingLivestockParametersCollection(this.Where(x => x.ParameterId > 0));

        #endregion
    }
}
