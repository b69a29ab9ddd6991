/*
 * Lists a packaging group, with its domain key built from its code and its security key from its
 * folder alone.
 */
using Bestmix.Domain.DomainObjects.Packaging;
using Newtonsoft.Json;

namespace Bestmix.Domain.ListObjects.Packaging
{
    public class ListPackagingGroup : ListObjectWithCodeDescFolder<PackagingGroup>
    {
        [JsonIgnore] public override string DomainKey => CreateDomainKey(Code);
        [JsonIgnore] public override string SecurityKey => CreateSecurityKey(FolderId);
    }
}
