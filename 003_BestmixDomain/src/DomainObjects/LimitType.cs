/*
 * Declares a code, description and folder domain object whose identity key comes from its code and
 * whose security key comes from its folder id.
 */
using Newtonsoft.Json;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.DomainObjects
{
    public class LimitType : DomainObjectWithCodeDescFolder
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
