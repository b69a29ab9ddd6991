/*
 * Represents a saved selection of entity ids of one domain type, stored as a blob collection,
 * which may be public or belong to one user. The domain type is not stored directly:
 * DomainSubTypeName is resolved to a BestmixSelectionType, which supplies the NorrorelDomainType,
 * and DomainTypeName and DomainSubType are derived from the same string. UserId decides ownership.
 * Null means public, and a value makes the selection private and part of both its domain key and
 * security key. Setters raise change notifications for every property derived from the changed
 * field.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Blobs.Common;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Common;
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Bestmix.Domain.DomainObjects
{
	public sealed class Selection : DomainObjectWithCodeDescFolder, IHasIsPrivate, ISelection, IHasDomainSubType<BestmixSelectionType>
	{
		private Int32? userId;
		private EntityIdBlobCollection selections;
		private String domainSubTypeName;

		public Selection()
		{
			Selections = new EntityIdBlobCollection();
		}

		[JsonIgnore]
		public override string DomainKey
		{
			get
			{
				// The key combines Code, UserId and sub-type, so the same code can exist once as
				// public and once per user for each selection type.
				return CreateDomainKey(base.Code, UserId, DomainSubTypeName);
			}
		}

		[JsonIgnore]
		public override string SecurityKey
		{
			get
			{
				return CreateSecurityKey(FolderId, UserId);
			}
		}

		[NonDatabaseField]
		[FieldToken("Field_Type")]
		[EnumNameField("DomainType")]
		[JsonIgnore]
		public string DomainTypeName
		{
			get
			{
				// Derived on every read through SelectionType and DomainType from
				// DomainSubTypeName, so it depends on that name resolving to a known selection
				// type.
				return DomainType.Name;
			}
		}

		[FieldToken("Field_Type")]
		[JsonIgnore]
		public NorrorelDomainType DomainType
		{
			get
			{
				return SelectionType.GetDomainType();
			}
		}

		[JsonIgnore]
		public BestmixSelectionType SelectionType
		{
			get
			{
				return BestmixSelectionType.GetByName(DomainSubTypeName);
			}
		}

		[DomainKeyField(2)]
		[DatabaseField]
		[AlwaysAvailableField]
		[ProtectedField]
		public Int32? UserId
		{
			get
			{
				return this.userId;
			}
			set
			{
				Int32? nullable = this.userId;
				Int32? nullable1 = value;
				// Compares both the value and HasValue with a non-short-circuit &. Null versus 0
				// therefore counts as a change, because both give 0 from GetValueOrDefault but
				// differ in HasValue.
				if (nullable.GetValueOrDefault() == nullable1.GetValueOrDefault() & nullable.HasValue == nullable1.HasValue)
				{
					return;
				}
				this.userId = value;
				// Domain key, security key, user, privacy flags and the id itself all derive from
				// UserId, so each one is notified.
				this.NotifyOfPropertyChange("DomainKey");
				this.NotifyOfPropertyChange("SecurityKey");
				this.NotifyOfPropertyChange("User");
				this.NotifyOfPropertyChange("IsPrivate");
				this.NotifyOfPropertyChange("IsPublic");
				this.NotifyOfPropertyChange("UserId");
			}
		}

		[JsonIgnore]
		public ListUser User
		{
			get
			{
				return base.GetListObject<ListUser>(this.UserId, true);
			}
		}

		[JsonIgnore]
		public Boolean IsPrivate
		{
			get
			{
				// A selection is private exactly when it has an owner. IsPublic is its negation.
				return this.UserId.HasValue;
			}
		}

		[FieldToken("Field_Public")]
		[OverviewField(11)]
		[JsonIgnore]
		public Boolean IsPublic
		{
			get
			{
				return !this.IsPrivate;
			}
		}

		[DatabaseField]
		[AlwaysAvailableField]
		[RefMapId(71)]
		public EntityIdBlobCollection Selections
		{
			get
			{
				return this.selections;
			}
			set
			{
				if (Object.Equals(this.selections, value))
				{
					return;
				}
				this.selections = value;
				// EntityIds reads straight through Selections, so replacing the collection must
				// also refresh it.
				this.NotifyOfPropertyChange("EntityIds");
				this.NotifyOfPropertyChange("Selections");
			}
		}

		[JsonIgnore]
		public IEnumerable<Int32> EntityIds
		{
			get
			{
				return this.Selections.EntityIds;
			}
		}

		[ProtectedField]
		[RequiredField]
		[DomainKeyField(3)]
		[DatabaseField]
		[AlwaysAvailableField]
		[ReadOnlyForExistingEntity]
		[FieldToken("Field_Type")]
		[EnumNameField("DomainSubType")]
		public String DomainSubTypeName
		{
			get
			{
				return this.domainSubTypeName;
			}
			set
			{
				if (String.Equals(this.domainSubTypeName, value, StringComparison.Ordinal))
				{
					return;
				}
				this.domainSubTypeName = value;
				// Changing the sub-type name changes the key and the whole resolved type chain, so
				// every property derived from it is notified.
				this.NotifyOfPropertyChange("DomainKey");
				this.NotifyOfPropertyChange("SelectionType");
				this.NotifyOfPropertyChange("DomainType");
				this.NotifyOfPropertyChange("DomainTypeName");
				this.NotifyOfPropertyChange("DomainSubType");
				this.NotifyOfPropertyChange("DomainSubTypeName");
			}
		}

		[FieldToken("Field_Type")]
		[JsonIgnore]
		[OverviewField(10)]
		public NorrorelDomainSubType DomainSubType
		{
			get
			{
				// Resolves the stored name through the framework's general sub-type lookup,
				// separately from the BestmixSelectionType lookup used by SelectionType.
				return NorrorelDomainSubType.GetByName(this.DomainSubTypeName);
			}
		}
	}
}
