/*
 * List entry for an allergen selection table that adds only keys: the domain key comes from Code
 * and the security key from FolderId, both kept out of JSON.
 */
using Norrorel.Framework.Properties;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Domain.ListObjects
{
    public class ListAllergenSelectionTable : ListObjectWithCodeDescFolder<AllergenSelectionTable>
    {
        #region Properties

        [Newtonsoft.Json.JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code);

        [Newtonsoft.Json.JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId);

        #endregion
    }
}
