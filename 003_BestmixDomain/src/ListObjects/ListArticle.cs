using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Domain.ListObjects
{
    /// <summary>
    /// List record keyed by code and secured by its folder.
    /// </summary>
    public sealed class ListArticle : ListObjectWithCodeDescFolder<Article>
    {
        #region Properties

        [Newtonsoft.Json.JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code);

        [Newtonsoft.Json.JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId);

        #endregion
    }
}
