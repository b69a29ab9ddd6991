/*
 * Represents a packaging material template in list form, keyed by its code and secured by its
 * folder.
 */
namespace Bestmix.Domain.ListObjects.Packaging
{
    using Norrorel.Framework.Core;
    using Bestmix.Domain.DomainObjects.Packaging;
    using Newtonsoft.Json;

    public class ListPackagingMaterialTemplate : ListObjectWithCodeDescFolder<PackagingMaterialTemplate>
    {
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(this.Code);
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(this.FolderId);
    }
}
