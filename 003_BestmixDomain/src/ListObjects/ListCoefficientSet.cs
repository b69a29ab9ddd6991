using System;
using Norrorel.Framework.Core;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.ListObjects
{
    /// <summary>
    /// List entry for a coefficient set. DomainKey comes from Code alone and SecurityKey from
    /// FolderId alone. Neither key is serialized.
    /// </summary>
    [Serializable]
    public sealed class ListCoefficientSet : ListObjectWithCodeDescFolder<CoefficientSet>
    {
        /// <summary>
        /// Key value for addressing the ListObject. From OverwritableObject. Returns a string concatenation of Code.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code);

        /// <summary>
        /// Key value for addressing privileges to one ListObject. From OverwritableObject. Returns FolderId.
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId);
    }
}
