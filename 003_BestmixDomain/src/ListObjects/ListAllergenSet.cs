/*
 * List entry for an allergen set whose domain key is built from Code and security key from
 * FolderId, neither serialized to JSON.
 */
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Domain.ListObjects
{
    public class ListAllergenSet : ListObjectWithCodeDescFolder<AllergenSet>
    {
        #region Properties

        [Newtonsoft.Json.JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code);

        [Newtonsoft.Json.JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId);

        #endregion
    }
}
