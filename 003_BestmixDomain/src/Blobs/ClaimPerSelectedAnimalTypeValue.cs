/*
 * Links a claim to an animal type, building on the base per-animal-type value. The key is
 * AnimalTypeId followed by ClaimId, and the claim itself is looked up from ClaimId on every read.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
	public class ClaimPerSelectedAnimalTypeValue : BasePerSelectedAnimalTypeValue
	{
		private int _claimId;

		public override string DomainKey
		{
			get { return CreateDomainKey(AnimalTypeId, ClaimId); }
		}

		[JsonProperty("ClaimId")]
		[DomainKeyField(2)]
		[ProtectedField]
		[DatabaseField]
		[RequiredField]
		public int ClaimId
		{
			get
			{
				return _claimId;
			}
			set
			{
				// Changing the id alters both the key and the looked-up claim, so both are
				// notified as well.
				if (_claimId == value) return;
				_claimId = value;
				NotifyOfPropertyChange(() => DomainKey);
				NotifyOfPropertyChange(() => Claim);
				NotifyOfPropertyChange(() => ClaimId);
			}
		}

		[JsonIgnore]
		public ListClaim Claim
		{
			get { return GetListObject<ListClaim>(ClaimId); }
		}

		public override string ToString()
		{
			// Shows the looked-up claim's DescriptionOrNoDescription text.
			return Claim.DescriptionOrNoDescription;
		}
	}
}
