/*
 * Records one selected claim selection table and whether it is the default choice. The table id
 * alone forms the key and also serves as EntityId, which the owning collection matches when
 * references are removed.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
	public class ClaimSelectionTableSelectionValue : BlobValue
	{
		private int _claimSelectionTableId;
		private bool _isDefault;

		[JsonIgnore]
		public override string DomainKey
		{
			get { return CreateDomainKey(ClaimSelectionTableId); }
		}

		[ProtectedField]
		[DomainKeyField(1)]
		[JsonProperty("Id")]
		[RequiredField]
		[DatabaseField]
		[FieldToken("Field_ClaimSelectionTable")]
		public int ClaimSelectionTableId
		{
			get
			{
				return _claimSelectionTableId;
			}
			set
			{
				if (_claimSelectionTableId == value) return;
				_claimSelectionTableId = value;
				NotifyOfPropertyChange(() => DomainKey);
				NotifyOfPropertyChange(() => ClaimSelectionTable);
				// EntityId mirrors this id, so it is notified alongside the key and the looked-up
				// table.
				NotifyOfPropertyChange(() => EntityId);
				NotifyOfPropertyChange(() => ClaimSelectionTableId);
			}
		}

		[JsonIgnore]
		public ListClaimSelectionTable ClaimSelectionTable
		{
			get { return GetListObject<ListClaimSelectionTable>(ClaimSelectionTableId); }
		}

		[JsonIgnore]
		public int EntityId
		{
			get { return ClaimSelectionTableId; }
		}

		/// <summary>
		/// The default flag decides which delete action the collection reports for this table, and
		/// it blocks removal of the reference.
		/// </summary>
		[JsonProperty("Def")]
		[DatabaseField]
		[FieldToken("Field_Default")]
		public bool IsDefault
		{
			get
			{
				return _isDefault;
			}
			set
			{
				if (_isDefault == value) return;
				_isDefault = value;
				NotifyOfPropertyChange(() => IsDefault);
			}
		}

		public override string ToString()
		{
			// The cast selects ListObject's DisplayValue for the looked-up table.
			return ((ListObject)ClaimSelectionTable).DisplayValue;
		}
	}
}
