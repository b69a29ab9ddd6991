/*
 * Lists storage bins by code, with access governed by their folder; both keys come straight from
 * the inherited Code and FolderId.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.ListObjects
{
    public class ListStorageBin : ListObjectWithCodeDescFolder<StorageBin>
    {
        [JsonIgnore]
        public override string DomainKey
        {
            get
            {
                // The folder is not part of this key, so moving a bin to another folder changes
                // only its security key.
                return CreateDomainKey(this.Code);
            }
        }

        [JsonIgnore]
        public override string SecurityKey
        {
            get
            {
                return CreateSecurityKey(this.FolderId);
            }
        }
    }
}
