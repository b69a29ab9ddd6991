/*
 * A list entry for an Origin that defines only its keys. The domain key comes from Code and the
 * security key from FolderId. DebuggerDisplay shows the key, description and creator while
 * debugging.
 */
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;
using System.Diagnostics;
using Norrorel.Framework;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.ListObjects
{
    [DebuggerDisplay("DomainKey:{DomainKey}, Description:{Description?.Text}, Created by: {CreatedByUserName}, {CreatedByUserName}")]
    public sealed class ListOrigin : ListObjectWithCodeDescFolder<Origin>
    {
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code);
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId);
    }
}
