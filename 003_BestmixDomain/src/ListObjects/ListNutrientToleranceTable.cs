/*
 * A list entry for a NutrientToleranceTable that adds only key definitions. The domain key is
 * built from Code and the security key from FolderId. DebuggerDisplay shows the key, description
 * and creator while debugging.
 */
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;
using System.Diagnostics;
using Norrorel.Framework;

namespace Bestmix.Domain.ListObjects
{
    [DebuggerDisplay("DomainKey:{DomainKey}, Description:{Description?.Text}, Created by: {CreatedByUserName}, {CreatedByUserName}")]
    public sealed class ListNutrientToleranceTable : ListObjectWithCodeDescFolder<NutrientToleranceTable>
    {
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code);
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId);
    }
}
