/*
 * List entry for an animal type that implements IPermissionNoneAllowed and builds its domain key
 * from Code and its security key from FolderId.
 */
using Bestmix.Domain.DomainObjects;
using Norrorel.Framework.Core;
using Norrorel.Framework.ListObjects;

namespace Bestmix.Domain.ListObjects
{
    public sealed class ListAnimalType : ListObjectWithCodeDescFolder<AnimalType>, IPermissionNoneAllowed
    {
        #region Properties

        [Newtonsoft.Json.JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code);

        [Newtonsoft.Json.JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId);

        #endregion
    }
}
