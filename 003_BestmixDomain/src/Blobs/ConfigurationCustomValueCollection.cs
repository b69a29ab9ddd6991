using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Blobs
{
    /// <summary>
    /// Used for handling a collection of <see cref="ConfigurationCustomValue"/>'s.
    /// </summary>
    public class ConfigurationCustomValueCollection : BlobValueCollection<ConfigurationCustomValue>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationCustomValueCollection"/> class.
        /// </summary>
        public ConfigurationCustomValueCollection()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationCustomValueCollection"/> class.
        /// </summary>
        /// <param name="content">Object that represents what the collection will contain.</param>
        public ConfigurationCustomValueCollection(IEnumerable<ConfigurationCustomValue> content)
        {
            // Items are added in the order given, which also keeps the filtered copy from
            // WithoutEmpty in the original order.
            AddRange(content);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Here "empty" means switched off: only entries whose Value is true are kept, so a false
        /// option is dropped rather than stored. Example: options A=true and B=false give a copy
        /// holding only A.
        /// </summary>
        public override BlobValueCollection<ConfigurationCustomValue> WithoutEmpty()
            => new ConfigurationCustomValueCollection(this.Where(x => x.Value));

        #endregion
    }
}
