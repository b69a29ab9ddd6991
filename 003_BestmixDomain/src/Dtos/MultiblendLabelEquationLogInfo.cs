/*
 * Records a product logging key together with a label logging key for a multiblend label equation,
 * plus a comparer that deduplicates these records by checking each key with its own comparer.
 */
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos
{
    public class MultiblendLabelEquationLogInfo
    {
        public MultiblendLabelEquationLogInfo(EntityCreationLoggingKeyData productLoggingKeyData, LabelLoggingKeyData labelLoggingKeyData)
        {
            ProductLoggingKeyData = productLoggingKeyData;
            LabelLoggingKeyData = labelLoggingKeyData;
        }

        public EntityCreationLoggingKeyData ProductLoggingKeyData { get; set; }
        /// <summary>
        /// Both keys are settable, and changing one after the record sits in a set keyed by the
        /// comparer changes its hash.
        /// </summary>
        public LabelLoggingKeyData LabelLoggingKeyData { get; set; }

    }

    public class MultiblendLabelEquationLogInfoComparer : EqualityComparer<MultiblendLabelEquationLogInfo>
    {
        private readonly EntityCreationLoggingKeyDataComparer _loggingKeyDataComparer;
        private readonly LabelLoggingKeyDataComparer _labelLoggingKeyDataComparer;


        public MultiblendLabelEquationLogInfoComparer(EntityCreationLoggingKeyDataComparer loggingKeyDataComparer, LabelLoggingKeyDataComparer labelLoggingKeyDataComparer)
        {
            _loggingKeyDataComparer = loggingKeyDataComparer;
            _labelLoggingKeyDataComparer = labelLoggingKeyDataComparer;
        }

        public override bool Equals(MultiblendLabelEquationLogInfo x, MultiblendLabelEquationLogInfo y)
        {
            if (x == y) return true;
            if (x == null || y == null) return false;

            // The label key goes through the label comparer, which also checks the label
            // definition id; the product key goes through the general key comparer.
            return _labelLoggingKeyDataComparer.Equals(x.LabelLoggingKeyData, y.LabelLoggingKeyData) && _loggingKeyDataComparer.Equals(x.ProductLoggingKeyData, y.ProductLoggingKeyData);
        }

        public override int GetHashCode(MultiblendLabelEquationLogInfo obj)
        {
            // Each key is hashed by the comparer that checks its equality, then the two hashes are
            // XORed.
            return _labelLoggingKeyDataComparer.GetHashCode(obj.LabelLoggingKeyData) ^ _loggingKeyDataComparer.GetHashCode(obj.ProductLoggingKeyData);
        }
    }
}
