/*
 * Holds an expression as a list entry with only the inherited code, description and folder; the
 * keys come from Code and FolderId.
 */
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.ListObjects
{
    public sealed class ListExpression : ListObjectWithCodeDescFolder<Expression> {

[JsonIgnore]
        public override string DomainKey {
            get { return CreateDomainKey(Code); }
        }
[JsonIgnore]
        public override string SecurityKey {
            get { return CreateSecurityKey(FolderId); }
        }
    }
}
