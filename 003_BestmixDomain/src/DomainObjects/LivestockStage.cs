/*
 * Livestock stages are keyed for identity by code alone, and their security key is taken from the
 * folder id they belong to.
 */
using Newtonsoft.Json;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.DomainObjects
{
    public class LivestockStage : DomainObjectWithCodeDescFolder
    {
        [JsonIgnore]
        public override string DomainKey => OverwritableObject.CreateDomainKey(
            (this.Code)
            );
        
        [JsonIgnore]
        public override string SecurityKey => OverwritableObject.CreateSecurityKey(
            (this.FolderId)
            );
    }
}
