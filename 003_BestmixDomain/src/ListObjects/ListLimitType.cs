/*
 * Holds a limit type list entry that is keyed by its code and secured by its folder, and whose
 * interfaces mark it as allowed with no permission and able to be blocked by security.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Newtonsoft.Json;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Domain.ListObjects
{
	public sealed class ListLimitType : ListObjectWithCodeDescFolder<LimitType>, IPermissionNoneAllowed, ICanBeBlockedBySecurity
	{
		public ListLimitType()
		{
		}

        [JsonIgnore]
		public override string DomainKey => CreateDomainKey(Code);

		[JsonIgnore]
		public override string SecurityKey => CreateSecurityKey(FolderId);
	}
}
