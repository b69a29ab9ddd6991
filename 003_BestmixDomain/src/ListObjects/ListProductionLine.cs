/*
 * A list entry for a production line, keyed by its code and secured by its folder. It marks itself
 * as allowed to have no permission and as blockable by security.
 */
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects.Formulas;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.ListObjects
{
    public class ListProductionLine : ListObjectWithCodeDescFolder<ProductionLine>, IPermissionNoneAllowed, ICanBeBlockedBySecurity
    {
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code);

        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId);
    }
}
