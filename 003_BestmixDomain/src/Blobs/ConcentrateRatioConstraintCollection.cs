using System.Collections.Generic;
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Blobs
{
    /// <summary>
    /// Helper class to be able to create strongly typed collections of <see cref="ConcentrateRatioConstraint"/> objects.
    /// </summary>
    public class ConcentrateRatioConstraintCollection : BlobValueCollection<ConcentrateRatioConstraint>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ConcentrateRatioConstraintCollection"/> class.
        /// </summary>
        public ConcentrateRatioConstraintCollection()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConcentrateRatioConstraintCollection"/> class.
        /// </summary>
        /// <param name="content"></param>
        public ConcentrateRatioConstraintCollection(IEnumerable<ConcentrateRatioConstraint> content)
        {
            // Copies the items of content in enumeration order; whether a null content or
            // duplicate items are rejected is left to the base collection's AddRange.
            AddRange(content);
        }

        #endregion
    }
}
