/*
 * Holds a lookup table list entry that is keyed by code and secured by folder, and whose
 * interfaces mark it as allowed with no permission and able to be blocked by security.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Newtonsoft.Json;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Domain.ListObjects
{
	public sealed class ListLookupTable : ListObjectWithCodeDescFolder<LookupTable>, IPermissionNoneAllowed, ICanBeBlockedBySecurity
	{
		public ListLookupTable()
		{
		}
		[JsonIgnore]
		public override string DomainKey => CreateDomainKey(Code);

		[JsonIgnore]
		public override string SecurityKey => CreateSecurityKey(FolderId);

	}
}
