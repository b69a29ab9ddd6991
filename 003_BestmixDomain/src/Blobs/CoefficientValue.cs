/*
 * Stores one coefficient's nullable value, keyed by its coefficient id, together with a separate
 * visual value and a record of original values. The security and blocking members hold no state of
 * their own: each reads the ListCoefficient looked up from CoefficientId, so changing the id
 * raises change notifications for all of them. Their setters accept only the value already in
 * effect and throw NotSupportedException for any other.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Newtonsoft.Json;
using System;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.Blobs
{
	public class CoefficientValue :
		BlobValue, ISecurityItem, ICanBeBlockedBySecurity
	{
		private int _coefficientId;
		private double? _value;
		private double? _visualValue;

		[JsonIgnore]
		public override string DomainKey => CreateDomainKey(CoefficientId);

		/// <summary>
		/// CoefficientListId
		/// </summary>
		[ProtectedField]
		[DomainKeyField(1)]
		[JsonProperty("Id"), RequiredField, DatabaseField]
		[FieldToken("Field_Coefficient")]
		public int CoefficientId
		{
			get
			{
				return _coefficientId;
			}
			set
			{
				if (_coefficientId == value)
				{
					return;
				}
				_coefficientId = value;
				// DomainKey, Coefficient and every permission member are computed from the id, so
				// each is announced here; without these calls listeners would not learn that those
				// values changed with the id.
				NotifyOfPropertyChange("DomainKey");
				NotifyOfPropertyChange("Coefficient");
				NotifyOfPropertyChange("BlockedBySecurity");
				NotifyOfPropertyChange("Permission");
				NotifyOfPropertyChange("HasReadPermission");
				NotifyOfPropertyChange("HasUpdatePermission");
				NotifyOfPropertyChange("HasDeletePermission");
				NotifyOfPropertyChange("CoefficientId");
			}
		}

		[JsonIgnore]
		public ListCoefficient Coefficient =>
			GetListObject<ListCoefficient>(CoefficientId);

		/// <summary>
		/// Value
		/// </summary>
		[JsonProperty("V"), DatabaseField]
		[FieldToken("Value")]
		public double? Value
		{
			get
			{
				return _value;
			}
			set
			{
				// Nullable.Equals treats two nulls as equal and compares doubles with Equals, so
				// writing null over null, or NaN over NaN, raises no notification.
				if (Nullable.Equals(_value, value))
				{
					return;
				}
				_value = value;
				NotifyOfPropertyChange();
			}
		}

		/// <summary>
		/// VisualValue
		/// </summary>
		public double? VisualValue
		{
			get
			{
				return _visualValue;
			}
			set
			{
				if (Nullable.Equals(_visualValue, value))
				{
					return;
				}
				_visualValue = value;
				NotifyOfPropertyChange();
			}
		}

		/// <summary>
		/// Original values of the properties registered as changed, keyed by property name.
		/// </summary>
		[JsonIgnore]
		public Dictionary<string, double?> ChangedInPropertyBag { get; } = new();

		/// <summary>
		/// Registers Value as changed, keeping the value it had before the first registered
		/// change.
		/// </summary>
		public void RegisterChangedInPropertyBag(double? originalValue)
		{
			// TryAdd leaves an existing entry untouched, so the first original value wins:
			// registering 5 and then 7 keeps 5 under the key "Value".
			ChangedInPropertyBag.TryAdd(nameof(Value), originalValue);
		}

		#region ICanBeBlockedBySecurity Members

		/// <summary>
		/// BlockedBySecurity
		/// </summary>
		[JsonIgnore]
		public bool BlockedBySecurity
		{
			get
			{
				return Coefficient.BlockedBySecurity;
			}
			set
			{
				// Writing the current value is a no-op; any other value throws, because the flag
				// is read from the coefficient list object and has no field here to store it.
				if (BlockedBySecurity == value) { return; }
				throw new NotSupportedException();
			}
		}

		#endregion ICanBeBlockedBySecurity Members

		#region ISecurityItem Members

		/// <summary>
		/// Permission
		/// </summary>
		[JsonIgnore]
		public EntityPermission Permission
		{
			get
			{
				return Coefficient.Permission;
			}
			set
			{
				if (Permission == value) { return; }
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// HasReadPermission
		/// </summary>
		[JsonIgnore]
		public bool HasReadPermission => Coefficient.HasReadPermission;

		/// <summary>
		/// HasUpdatePermission
		/// </summary>
		[JsonIgnore]
		public bool HasUpdatePermission => Coefficient.HasUpdatePermission;

		/// <summary>
		/// HasDeletePermission
		/// </summary>
		[JsonIgnore]
		public bool HasDeletePermission => Coefficient.HasDeletePermission;

		#endregion ISecurityItem Members
	}
}
