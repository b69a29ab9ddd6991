/*
 * Holds a livestock stage list entry whose domain key comes from its code and whose security key
 * comes from its folder.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.ListObjects
{
	public sealed class ListLivestockStage : ListObjectWithCodeDescFolder<LivestockStage>
	{
		public ListLivestockStage()
		{
		}
		[JsonIgnore]
		public override string DomainKey => CreateDomainKey(Code);

		[JsonIgnore]
		public override string SecurityKey => CreateSecurityKey(FolderId);

	}
}
