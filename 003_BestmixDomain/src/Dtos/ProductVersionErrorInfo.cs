/*
 * Holds the logging key data of a product and of its product master, together with the conflicting
 * version numbers. The properties are get-only and are set once by the constructor. The list is
 * stored as passed, so changes made through it are visible to every holder.
 */
using System.Collections.Generic;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Domain.Dtos
{
    public class ProductVersionErrorInfo
    {
        public EntityCreationLoggingKeyData ProductLoggingKeyData { get; }
        public EntityCreationLoggingKeyData ProductMasterLoggingKeyData { get; }
        public List<int> ConflictedVersions { get; }

        public ProductVersionErrorInfo(EntityCreationLoggingKeyData productLoggingKeyData,
            EntityCreationLoggingKeyData productMasterLoggingKeyData,
            List<int> conflictedVersions)
        {
            ProductMasterLoggingKeyData = productMasterLoggingKeyData;
            ProductLoggingKeyData = productLoggingKeyData;
            ConflictedVersions = conflictedVersions;
        }
    }
}
