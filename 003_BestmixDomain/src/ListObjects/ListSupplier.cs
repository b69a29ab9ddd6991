/*
 * Lists suppliers keyed by their code, with security derived from the folder they belong to.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.ListObjects
{
    public sealed class ListSupplier : ListObjectWithCodeDescFolder<Supplier>
    {
        [JsonIgnore]
        public override string DomainKey
        {
            get
            {
                // Changing FolderId alters only SecurityKey; the domain key depends on Code alone.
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
