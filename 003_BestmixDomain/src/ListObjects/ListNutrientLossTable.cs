/*
 * A list entry for a NutrientLossTable. It defines only a Code-based domain key and a
 * FolderId-based security key.
 */
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;
using Norrorel.Framework;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.ListObjects
{
    public class ListNutrientLossTable : ListObjectWithCodeDescFolder<NutrientLossTable>
    {
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code);
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId);
    }
}
