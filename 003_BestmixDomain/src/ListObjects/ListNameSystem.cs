/*
 * A list entry for a NameSystem that adds only its keys: the domain key comes from Code and the
 * security key from FolderId.
 */
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;
using Norrorel.Framework;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.ListObjects
{
    public class ListNameSystem : ListObjectWithCodeDescFolder<NameSystem>
    {
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code);
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId);
    }
}
