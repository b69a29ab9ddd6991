/*
 * Represents a security role as a list object. Its domain key comes from Code and its security key
 * from FolderId alone. Neither key is written to JSON.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.ListObjects
{
    public class ListSecurityRole : ListObjectWithCodeDescFolder<SecurityRole>
    {
        #region JsonProperties

        [JsonIgnore]
        public override string DomainKey
            => CreateDomainKey(Code);

        [JsonIgnore]
        public override string SecurityKey
            => CreateSecurityKey(FolderId);
        #endregion
    }
}
