/*
 * A list entry for a NutrientSet that adds only key definitions. The domain key is built from Code
 * and the security key from FolderId. DebuggerDisplay shows the key, description text and creator
 * name while debugging.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;
using System.Diagnostics;
using Norrorel.Framework;

namespace Bestmix.Domain.ListObjects
{
    [DebuggerDisplay("DomainKey:{DomainKey}, Description:{Description?.Text}, Created by: {CreatedByUserName}, {CreatedByUserName}")]
    public sealed class ListNutrientSet : ListObjectWithCodeDescFolder<NutrientSet>
    {
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code);
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId);
    }
}
