/*
 * Holds permission entries and derives or removes cross-entity references from the entries aimed
 * at a single instance. Only ForOneInstance entries with a target domain type take part, and each
 * is identified by its value parsed as an integer id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;

namespace Norrorel.Framework.Blobs.Common
{
    public class SecurityPropertyPermissionCollection : BlobValueCollection<SecurityPropertyPermission>
    {
        #region Constructors

        public SecurityPropertyPermissionCollection()
        {

        }

        public SecurityPropertyPermissionCollection(IEnumerable<SecurityPropertyPermission> content)
        {
            AddRange(content, null);
        }

        #endregion

        public override BlobValueCollection<SecurityPropertyPermission> WithoutEmpty()
        {
            // Builds a new collection from the entries whose permission is not exactly None,
            // leaving this collection unchanged.
            var result = new SecurityPropertyPermissionCollection(this.Where(x => x.Permission != EntityPermission.None));
            return result;
        }

        public EntityBlobReferenceCollection GetBlobReferences(string blobfieldname)
        {
            var result = new EntityBlobReferenceCollection();

            // Groups single-instance entries by target domain type and merges one reference set
            // per group. For example, ids "5" and "7" on one type and "9" on another give two
            // groups; a non-numeric value contributes int.MinValue.
            foreach (var group in this.Where(x => x.Mode == SecurityPropertyMode.ForOneInstance && x.SecurityPropertyDomainType != null).GroupBy(x => x.SecurityPropertyDomainType))
            {
                result.Merge(new EntityBlobReferenceCollection(blobfieldname, group.Key, group.Select(x => x.SecurityPropertyValueAsInt), NorrorelForeignKeyDeleteAction.DeleteBlobRow));
            }

            return result;
        }


        public void RemoveBlobReference(NorrorelDomainType domaintype, int idToRemove)
        {
            // Matches are gathered into a separate list first and removed afterwards, so the
            // collection is not changed while it is being enumerated.
            var toRemove = new List<SecurityPropertyPermission>();

            foreach (var item in this.Where(x => x.Mode == SecurityPropertyMode.ForOneInstance && x.SecurityPropertyDomainType == domaintype && x.SecurityPropertyValueAsInt == idToRemove))
            {
                toRemove.Add(item);
            }

            this.RemoveRange(toRemove);
        }

        public void RemoveBlobReferences(NorrorelDomainType domaintype, List<int> idsToRemove)
        {
            // A hash set makes each membership test constant time, where scanning the id list
            // would be repeated for every entry.
            var idsToRemoveHash = idsToRemove.ToHashSet();
            var toRemove = new List<SecurityPropertyPermission>();

            foreach (var item in this.Where(x => x.Mode == SecurityPropertyMode.ForOneInstance && x.SecurityPropertyDomainType == domaintype && idsToRemoveHash.Contains(x.SecurityPropertyValueAsInt)))
            {
                toRemove.Add(item);
            }

            this.RemoveRange(toRemove);
        }
    }
}
