/*
 * Stores a security role's permissions as four persisted collections (property permissions,
 * function permissions, per-field mode overrides and per-domain-type data-permission overrides),
 * plus a memo, and resolves effective settings from them. Each overridable setting has a getter
 * that reads the override when one exists and otherwise falls back to a default from the domain
 * meta-model, returning a flag that tells whether an explicit override was used. Setters create or
 * update an override entry in place. SetSecurityPropertyMode also checks the role's existing
 * property permissions and throws when one of them has a different mode. The full-permission flags
 * are derived on demand from FunctionalPermissions.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs.Common;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace Bestmix.Domain.DomainObjects
{
	public sealed class SecurityRole : DomainObjectWithCodeDescFolder, ISecurityRole
	{
		private SecurityPropertyPermissionCollection securityPropertyPermissions;
		private FunctionPermissionCollection functionalPermissions;
		/// <summary>
		/// Per-field mode overrides keyed "DomainTypeName.VersionName.FieldName"; a field with no
		/// entry uses the meta-model default.
		/// </summary>
		private SecurityPropertyModeValueCollection nonDefaultPropertyModes;
		/// <summary>
		/// Data-permission mode overrides keyed by domain type name alone; a type with no entry
		/// uses its own DefaultDataPermissionMode.
		/// </summary>
		private DataPermissionTypeCollection nonDefaultDomainTypePermissionModes;
		private string memo;

		/// <summary>
		/// Every collection starts empty, so the indexers and LINQ queries below work on a new role
		/// without null checks, unless a setter later assigns null.
		/// </summary>
		public SecurityRole()
		{
			FunctionalPermissions = new FunctionPermissionCollection();
			SecurityPropertyPermissions = new SecurityPropertyPermissionCollection();
			NonDefaultPropertyModes = new SecurityPropertyModeValueCollection();
			NonDefaultDomainTypePermissionModes = new DataPermissionTypeCollection();
		}

		[JsonIgnore]
		public override string DomainKey
		{
			get
			{
				// Role identity depends on Code only. SecurityKey below depends on the folder
				// instead, so moving a role between folders changes its security scope but not its
				// identity.
				return CreateDomainKey(base.Code);
			}
		}

		[JsonIgnore]
		public override string SecurityKey
		{
			get
			{
				return CreateSecurityKey(FolderId);
			}
		}

		[DatabaseField]
		[RefMapId(74)]
		public SecurityPropertyPermissionCollection SecurityPropertyPermissions
		{
			get
			{
				return this.securityPropertyPermissions;
			}
			set
			{
				// Assigning an equal value returns early, so no change notification is raised and
				// the entity does not look modified.
				if (Object.Equals(this.securityPropertyPermissions, value))
				{
					return;
				}
				this.securityPropertyPermissions = value;
				this.NotifyOfPropertyChange("SecurityPropertyPermissions");
			}
		}

		[DatabaseField]
		[RefMapId(75)]
		public FunctionPermissionCollection FunctionalPermissions
		{
			get
			{
				return this.functionalPermissions;
			}
			set
			{
				if (Object.Equals(this.functionalPermissions, value))
				{
					return;
				}
				this.functionalPermissions = value;
				// Both full-permission flags are computed from this collection, so bindings on
				// them must be refreshed whenever it is replaced.
				this.NotifyOfPropertyChange("HasFullDataPermission");
				this.NotifyOfPropertyChange("HasFullFunctionPermission");
				this.NotifyOfPropertyChange("FunctionalPermissions");
			}
		}

		[DatabaseField]
		[RefMapId(76)]
		public SecurityPropertyModeValueCollection NonDefaultPropertyModes
		{
			get
			{
				return this.nonDefaultPropertyModes;
			}
			set
			{
				if (Object.Equals(this.nonDefaultPropertyModes, value))
				{
					return;
				}
				this.nonDefaultPropertyModes = value;
				this.NotifyOfPropertyChange("NonDefaultPropertyModes");
			}
		}

		[DatabaseField]
		[RefMapId(77)]
		public DataPermissionTypeCollection NonDefaultDomainTypePermissionModes
		{
			get
			{
				return this.nonDefaultDomainTypePermissionModes;
			}
			set
			{
				if (Object.Equals(this.nonDefaultDomainTypePermissionModes, value))
				{
					return;
				}
				this.nonDefaultDomainTypePermissionModes = value;
				this.NotifyOfPropertyChange("NonDefaultDomainTypePermissionModes");
			}
		}

		[DatabaseField]
		public String Memo
		{
			get
			{
				return this.memo;
			}
			set
			{
				if (String.Equals(this.memo, value, StringComparison.Ordinal))
				{
					return;
				}
				this.memo = value;
				this.NotifyOfPropertyChange("Memo");
			}
		}

		/// <summary>
		/// Gives Read only when the type is Site and the referenced object's Id is -1; for any
		/// other combination secProp is left unchanged.
		/// </summary>
		public void ProcessDefaultPermissionOnId(NorrorelDomainType domainType, IListObject fkObject, SecurityPropertyPermission secProp)
		{
			if ((domainType.Name == BestmixDomainType.Site.Name) && (fkObject.Id == -1))
			{
				secProp.Permission = EntityPermission.Read;
				return;
			}
		}

		public void ProcessDefaultPermissions(String domainTypeName)
		{
			// Only Bypass-mode permissions on the SiteId field of the given type are touched. For
			// example, an entry whose SecurityPropertyValueAsInt is -1 becomes DownwardsAndCreate,
			// and an entry with value 5 is skipped.
			foreach (SecurityPropertyPermission securityPropertyPermission in (
				from x in SecurityPropertyPermissions
				where x.DomainTypeName == domainTypeName && x.SecurityPropertyFieldName == "SiteId" && x.Mode == SecurityPropertyMode.Bypass
				select x))
			{
				if (securityPropertyPermission.SecurityPropertyValueAsInt != -1)
				{
					continue;
				}
				securityPropertyPermission.Permission = EntityPermission.DownwardsAndCreate;
			}
			// The same -1 rule is applied to CustomerId, but only for these two overlay types, and
			// it grants Create instead.
			if (domainTypeName == "IngredientCustomerOverlay" || domainTypeName == "IngredientPricelistCustomerOverlay")
			{
				foreach (SecurityPropertyPermission securityPropertyPermission1 in (
					from x in SecurityPropertyPermissions
					where x.DomainTypeName == domainTypeName && x.SecurityPropertyFieldName == "CustomerId" && x.Mode == SecurityPropertyMode.Bypass
					select x))
				{
					if (securityPropertyPermission1.SecurityPropertyValueAsInt != -1)
					{
						continue;
					}
					securityPropertyPermission1.Permission = EntityPermission.Create;
				}
			}
		}

		[JsonIgnore]
		public bool HasFullDataPermission
		{
			get
			{
				FunctionPermissionCollection functionalPermissions = FunctionalPermissions;
				// A temporary FunctionPermission is built only to compute the domain key for the
				// full-data permission name, so the lookup uses the same key format as stored
				// entries.
				FunctionPermission functionPermission = new FunctionPermission();
				functionPermission.PermissionName = NorrorelFunctionPermission.FullDataPermission.Name;
				FunctionPermission functionPermission1 = functionalPermissions.GetByDomainKey(functionPermission.DomainKey);
				// A role with no such entry counts as not having full data permission, the same as
				// an entry with Allowed false.
				bool flag = functionPermission1 == null ? false : functionPermission1.Allowed;
				return flag;
			}
		}

		[JsonIgnore]
		public bool HasFullFunctionPermission
		{
			get
			{
				FunctionPermissionCollection functionalPermissions = FunctionalPermissions;
				FunctionPermission functionPermission = new FunctionPermission();
				functionPermission.PermissionName = NorrorelFunctionPermission.FullFunctionPermission.Name;
				FunctionPermission functionPermission1 = functionalPermissions.GetByDomainKey(functionPermission.DomainKey);
				// Uses the same temporary-key lookup as HasFullDataPermission. A missing entry
				// yields false.
				return functionPermission1 == null ? false : functionPermission1.Allowed;
			}
		}


		public (SecurityPropertyMode mode, Boolean inherited) GetSecurityPropertyMode(NorrorelDomainType domainType, String storedVersionName, String fieldName)
		{
			SecurityPropertyMode? value;
			// Builds the override key from three parts, so type "A", version "V" and field "F"
			// give "A.V.F". The same key is produced in SetSecurityPropertyMode.
			string vsName = String.Concat(domainType.Name, ".", storedVersionName, ".", fieldName);
			SecurityPropertyModeValue item = NonDefaultPropertyModes[vsName];
			if (item != null)
			{
				value = item.Value;
			}
			else
			{
				value = null;
			}
			SecurityPropertyMode? nullable = value;
			// With no override value, the mode comes from the meta-model field info for fieldName
			// on this domain type.
			SecurityPropertyMode securityPropertyDefaultMode = nullable ?? NorrorelMetaModel.GetClassInfo(domainType).GetFieldInfo(fieldName).SecurityPropertyDefaultMode;
			// The second result is true only when an entry exists and its Value is non-null. It
			// reports an explicit override, not a default.
			bool flag = item == null ? false : item.Value != null;
			return (securityPropertyDefaultMode, flag);
		}

		public void SetSecurityPropertyMode(NorrorelDomainType domainType, String storedVersionName, String fieldName, SecurityPropertyMode mode)
		{
			string str = String.Concat(domainType.Name, ".", storedVersionName, ".", fieldName);
			SecurityPropertyModeValue item = NonDefaultPropertyModes[str];
			// A missing key creates a new entry and adds it to the collection. An existing entry
			// is updated in place below.
			if (item == null)
			{
				SecurityPropertyModeValue securityPropertyModeValue = new SecurityPropertyModeValue();
				securityPropertyModeValue.Key = str;
				securityPropertyModeValue.Value = mode;
				item = securityPropertyModeValue;
				NonDefaultPropertyModes.Add(item);
			}
			item.Value = mode;
			// The override is written before this check, so if the check throws,
			// NonDefaultPropertyModes still holds the new mode.
			foreach (SecurityPropertyPermission securityPropertyPermission in (
				from x in SecurityPropertyPermissions
				where x.DomainTypeName == domainType.Name && x.PermissionVersionName == storedVersionName && x.SecurityPropertyFieldName == fieldName
				select x))
			{
				// Only permissions on the same type, version and field are compared. Any one whose
				// mode differs from the requested mode aborts the call.
				if (securityPropertyPermission.Mode == mode)
				{
					continue;
				}
				string name = domainType.Name;
				// Slots 7 to 10 are filled after creation with the offending permission's value
				// and mode, giving a message of the form "...SecurityProperty (id:value) with mode
				// 'X'. Please correct".
				Object[] objArray = new Object[] { "Tried to change mode for secprop '", name, ".", fieldName, "' to '", mode, "' but there was a SecurityProperty (id:", null, null, null, null };
				objArray[7] = securityPropertyPermission.SecurityPropertyValue;
				objArray[8] = ") with mode '";
				objArray[9] = securityPropertyPermission.Mode;
				objArray[10] = "'. Please correct";
				throw new NorrorelException(NorrorelExceptionCode.Internal, String.Concat(objArray), null, null, null);
			}
		}

		public (SecurityDataPermissionMode permissionMode, Boolean inherited) GetDomainTypeDataPermissionMode(NorrorelDomainType domainType)
		{
			SecurityDataPermissionMode? value;
			DataPermissionType item = NonDefaultDomainTypePermissionModes[domainType.Name];
			if (item != null)
			{
				value = item.Value;
			}
			else
			{
				value = null;
			}
			SecurityDataPermissionMode? nullable = value;
			// Without an override, the domain type's own DefaultDataPermissionMode applies. Unlike
			// property modes, the version name plays no part here.
			SecurityDataPermissionMode securityDataPermissionMode = nullable ?? domainType.DefaultDataPermissionMode;
			bool flag = item == null ? false : item.Value != null;
			return (securityDataPermissionMode, flag);
		}

		public void SetDomainTypeDataPermissionMode(NorrorelDomainType domainType, SecurityDataPermissionMode permissionMode)
		{
			DataPermissionType item = NonDefaultDomainTypePermissionModes[domainType.Name];
			// Creates the entry on first use and returns. Later calls only overwrite Value, so the
			// collection keeps at most one entry per type name set through this method.
			if (item == null)
			{
				DataPermissionType dataPermissionType = new DataPermissionType();
				dataPermissionType.Key = domainType.Name;
				dataPermissionType.Value = permissionMode;
				item = dataPermissionType;
				NonDefaultDomainTypePermissionModes.Add(item);
				return;
			}
			item.Value = permissionMode;
		}
	}
}
