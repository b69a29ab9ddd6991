/*
 * Holds external material constraints as a blob collection keyed by constraint id, fetches one by
 * id, and can produce a copy without entries that carry nothing beyond their default settings.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Blobs
{
    public class ExternalMaterialConstraintCollection : BlobValueCollection<ExternalMaterialConstraint>
    {
        public ExternalMaterialConstraintCollection() { }

        public ExternalMaterialConstraintCollection(IEnumerable<ExternalMaterialConstraint> content)
        {
            AddRange(content);
        }

        public ExternalMaterialConstraint Find(int externalConstraintId)
        {
            return GetByDomainKey(OverwritableObject.CreateDomainKey(externalConstraintId));
        }

        /// <summary>
        /// Keeps an entry when its constraint type differs from the default for its extra type
        /// (Absolute when the extra type is Ratio, AmountMain otherwise), when a constraint is
        /// defined, or when either command id is set. The result is a new collection and this one
        /// is left unchanged.
        /// </summary>
        public override BlobValueCollection<ExternalMaterialConstraint> WithoutEmpty()
        {
            return new ExternalMaterialConstraintCollection(this.Where(x => x.ConstraintTypeName !=
                (x.ExtraConstraintTypeName == BestmixExternalMaterialConstraintType.Ratio.Name
                    ? BestmixFormulaExtraMaterialConstraintType.Absolute.Name
                    : BestmixFormulaExtraMaterialConstraintType.AmountMain.Name) || x.HasConstraintDefined ||
                               x.LimitsCommandId != null || x.MinMaxCommandId != null));
        }
    }
}
