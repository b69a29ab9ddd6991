/*
 * Models one permission entry. A domain type, a mode, a field name, a value and a version name
 * form its key, and an EntityPermission flag set holds the granted rights. Each key setter ignores
 * an unchanged value by ordinal comparison. Otherwise it raises change notifications for DomainKey
 * and for every computed member that reads that field, since those members are derived on each
 * read and not stored. The computed members look the field up in the meta model and resolve the
 * value to an enum value or a list object. From these they produce display text, an image and
 * hierarchy positions, while the Can members expose the flags as booleans and images.
 */
using System;
using System.Linq;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Security;
using Newtonsoft.Json;

namespace Norrorel.Framework.Blobs.Common
{
    public class SecurityPropertyPermission : BlobValue, IHasImage, IHierarchical, ISecurityPropertyPermission
    {
        /// <summary>
        /// Backing fields for the key parts and the permission; _attribute is filled lazily by
        /// SecurityPropertyAttribute, and _overridedImage is written only through OverrideImage.
        /// </summary>
        private string _domaintypeName;
        private SecurityPropertyMode _mode;
        private string _securityPropertyFieldName;
        private string _securityPropertyValue;
        private string _permissionVersionName;
        private EntityPermission _permission;
        private ForeignKeyIdAttribute _attribute;
        private NorrorelImage _overridedImage;

        /// <summary>
        /// Sentinel version names; the two-argument constructor stores NoVersion, so an entry built
        /// that way carries that string as the fifth part of its key.
        /// </summary>
        public static string AllVersions { get { return "Permission_AllVersions"; } }
        public static string NoVersion { get { return "Permission_NoVersion"; } }

        /// <summary>
        /// Joins the names with VersionSeparator, e.g. ("A", "B") gives "A|B"; a single name comes
        /// back unchanged, and no names give an empty string.
        /// </summary>
        public static string ToPermissionVersionName(params string[] versionNames)
        {
            return string.Join(VersionSeparator, versionNames);
        }

        public static string VersionSeparator { get { return "|"; } }

        /// <summary>
        /// Marker strings: the two-argument constructor writes ForAllInstancesIdFieldName as the
        /// field name and ForAllInstances as the value, and IsForAllInstances tests the field name
        /// against ForAllInstancesIdFieldName.
        /// </summary>
        public static string ForAllInstances = "All";
        public static string ForAllInstancesIdFieldName = "ForAllInstances";
        public static string System = "System";
        public static string Myself = "Myself";
        public static string AllOthers = "AllOthers";

        /// <summary>
        /// Leaves all fields at their defaults; the setters then fill the key parts, each raising
        /// its notifications, and PermissionVersionName is marked as a required field.
        /// </summary>
        public SecurityPropertyPermission()
        {
        }

        /// <summary>
        /// Builds an entry that applies to every instance of the domain type: mode ForAllInstances,
        /// field name "ForAllInstances", value "All" and version NoVersion.
        /// </summary>
        public SecurityPropertyPermission(string domainTypeName, EntityPermission permission)
        {
            DomainTypeName = domainTypeName;
            SecurityPropertyFieldName = ForAllInstancesIdFieldName;
            Mode = SecurityPropertyMode.ForAllInstances;
            SecurityPropertyValue = ForAllInstances;
            Permission = permission;
            PermissionVersionName = NoVersion;
        }

        /// <summary>
        /// Assigns each key part through its setter, so each assignment raises its notifications;
        /// the combination of mode, field name and value is taken as given.
        /// </summary>
        public SecurityPropertyPermission(string domainTypeName, string securityPropertyIdFieldName, SecurityPropertyMode mode, string securityPropertyValue, EntityPermission permission, string permissionVersionName)
        {
            DomainTypeName = domainTypeName;
            SecurityPropertyFieldName = securityPropertyIdFieldName;
            Mode = mode;
            SecurityPropertyValue = securityPropertyValue;
            Permission = permission;
            PermissionVersionName = permissionVersionName;
        }

        #region DomainKey

        /// <summary>
        /// Composed from the five DomainKeyField parts in their attribute order 1 to 5 and
        /// recomputed on every read, which is why every key setter notifies it.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey
        {
            get
            {
                return OverwritableObject.CreateDomainKey(DomainTypeName, Mode, SecurityPropertyFieldName, SecurityPropertyValue, PermissionVersionName);
            }
        }

        #endregion

        #region DomainTypeName

        [JsonProperty("Type")]
        [ProtectedField]
        [DomainKeyField(1)]
        [DatabaseField]
        public string DomainTypeName
        {
            get { return _domaintypeName; }
            set
            {
                // Ordinal comparison, so a change only in letter case still counts as a change;
                // returning on equal values avoids a burst of notifications for a no-op
                // assignment.
                if (string.Equals(_domaintypeName, value, StringComparison.Ordinal))
                    return;

                _domaintypeName = value;

                // The domain type drives the meta model lookup, the reflected property, both
                // domain types and everything derived from them, so all those computed names are
                // notified, with the property itself notified last.
                NotifyOfPropertyChange("DomainKey");

                NotifyOfPropertyChange("DomainType");
                NotifyOfPropertyChange("SecurityPropertyAttribute");
                NotifyOfPropertyChange("SecurityPropertyDomainType");
                NotifyOfPropertyChange("SecurityPropertyListObject");
                NotifyOfPropertyChange("DisplayValue");
                NotifyOfPropertyChange("HierarchicalId");
                NotifyOfPropertyChange("ParentId");
                NotifyOfPropertyChange("SiblingPosition");
                NotifyOfPropertyChange("Image");
                NotifyOfPropertyChange("SecurityPropertyFieldInfo");
                NotifyOfPropertyChange("SecurityPropertyEnumValue");
                NotifyOfPropertyChange("SecurityPropertyObjectFieldName");
                NotifyOfPropertyChange("DomainTypeName");
            }
        }

        [JsonIgnore]
        public NorrorelDomainType DomainType
        {
            get
            {
                // Resolved by name on every read and not cached, so it follows DomainTypeName
                // without extra state.
                return NorrorelDomainType.GetByName(DomainTypeName);
            }
        }

        #endregion

        #region Mode

        [JsonProperty("Mode")]
        [ProtectedField]
        [DomainKeyField(2)]
        [DatabaseField]
        public SecurityPropertyMode Mode
        {
            get { return _mode; }
            set
            {
                if (_mode == value)
                    return;

                _mode = value;

                NotifyOfPropertyChange("DomainKey");

                // Mode gates the inheritance flags, IsForAllInstances, IsForEnumValue, the list
                // object lookup and the hierarchy members, so each of these is notified.
                NotifyOfPropertyChange("IsInheritedSecurityPropertyWhenHavingList");
                NotifyOfPropertyChange("IsInheritedSecurityPropertyWhenHavingCreate");
                NotifyOfPropertyChange("DisplayValue");
                NotifyOfPropertyChange("IsInheritedSecurityPropertyWhenHavingRead");
                NotifyOfPropertyChange("IsInheritedSecurityPropertyWhenHavingUpdate");
                NotifyOfPropertyChange("IsInheritedSecurityPropertyWhenHavingDelete");
                NotifyOfPropertyChange("IsForAllInstances");

                NotifyOfPropertyChange("IsForEnumValue");
                NotifyOfPropertyChange("SecurityPropertyDomainType");
                NotifyOfPropertyChange("SecurityPropertyListObject");
                NotifyOfPropertyChange("HierarchicalId");
                NotifyOfPropertyChange("ParentId");
                NotifyOfPropertyChange("SiblingPosition");
                NotifyOfPropertyChange("Image");
                NotifyOfPropertyChange("Mode");
            }
        }

        #endregion

        #region SecurityPropertyFieldName

        [JsonProperty("Prop")]
        [ProtectedField]
        [DomainKeyField(3)]
        [DatabaseField]
        public string SecurityPropertyFieldName
        {
            get { return _securityPropertyFieldName; }
            set
            {
                if (string.Equals(_securityPropertyFieldName, value, StringComparison.Ordinal))
                    return;

                _securityPropertyFieldName = value;

                // The field name selects the meta model field info, the reflected foreign key
                // attribute and the AuthorizedOnId test, so their dependents are notified here.
                NotifyOfPropertyChange("DomainKey");

                NotifyOfPropertyChange("SecurityPropertyFieldInfo");
                NotifyOfPropertyChange("SecurityPropertyEnumValue");
                NotifyOfPropertyChange("DisplayValue");

                NotifyOfPropertyChange("Image");
                NotifyOfPropertyChange("SecurityPropertyObjectFieldName");
                NotifyOfPropertyChange("SecurityPropertyDomainType");
                NotifyOfPropertyChange("SecurityPropertyListObject");
                NotifyOfPropertyChange("HierarchicalId");
                NotifyOfPropertyChange("ParentId");
                NotifyOfPropertyChange("SiblingPosition");
                NotifyOfPropertyChange("IsForAllInstances");
                NotifyOfPropertyChange("AuthorizedOnId");
                NotifyOfPropertyChange("SecurityPropertyAttribute");
                NotifyOfPropertyChange("SecurityPropertyFieldName");
            }
        }

        #endregion

        #region SecurityPropertyValue

        [JsonProperty("Val")]
        [ProtectedField]
        [DomainKeyField(4)]
        [DatabaseField]
        public string SecurityPropertyValue
        {
            get { return _securityPropertyValue; }
            set
            {
                if (string.Equals(_securityPropertyValue, value, StringComparison.Ordinal))
                    return;

                _securityPropertyValue = value;

                // The value feeds the integer parse, the enum lookup, the list object and the
                // inheritance flags, so all of them are notified.
                NotifyOfPropertyChange("DomainKey");

                NotifyOfPropertyChange("SecurityPropertyValueAsInt");
                NotifyOfPropertyChange("SecurityPropertyListObject");
                NotifyOfPropertyChange("DisplayValue");
                NotifyOfPropertyChange("HierarchicalId");
                NotifyOfPropertyChange("ParentId");
                NotifyOfPropertyChange("SiblingPosition");
                NotifyOfPropertyChange("SecurityPropertyEnumValue");
                NotifyOfPropertyChange("Image");
                NotifyOfPropertyChange("IsInheritedSecurityPropertyWhenHavingList");
                NotifyOfPropertyChange("IsInheritedSecurityPropertyWhenHavingCreate");
                NotifyOfPropertyChange("IsInheritedSecurityPropertyWhenHavingRead");
                NotifyOfPropertyChange("IsInheritedSecurityPropertyWhenHavingUpdate");
                NotifyOfPropertyChange("IsInheritedSecurityPropertyWhenHavingDelete");
                NotifyOfPropertyChange("SecurityPropertyValue");
            }
        }

        #endregion

        #region PermissionVersionName

        [JsonProperty("PVN")]
        [ProtectedField]
        [DomainKeyField(5)]
        [DatabaseField]
        [RequiredField]
        public string PermissionVersionName
        {
            get { return _permissionVersionName; }
            set
            {
                if (string.Equals(_permissionVersionName, value, StringComparison.Ordinal))
                    return;

                _permissionVersionName = value;
                // Among the members here only DomainKey reads the version name, so only it and the
                // property itself are notified.
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("PermissionVersionName");
            }
        }

        #endregion

        [JsonIgnore]
        public int SecurityPropertyValueAsInt
        {
            get
            {
                // Parses the value as an integer id without throwing: "42" gives 42, while
                // anything unparseable, such as "All" or null, gives int.MinValue.
                if (!int.TryParse(SecurityPropertyValue, out var resultaat))
                {
                    return int.MinValue;
                }

                return resultaat;
            }
        }

        [JsonIgnore]
        public NorrorelEnum SecurityPropertyEnumValue
        {
            get
            {
                // Without field info for the current type and field name there is no enum type to
                // search, so null is returned before the lookup.
                if (SecurityPropertyFieldInfo is null)
                {
                    return null;
                }

                // Looks the value up by name within the field's enum type;
                // SecurityPropertyFieldInfo is evaluated again here, repeating the meta model
                // lookup.
                return NorrorelEnum.GetByName(SecurityPropertyFieldInfo.SecurityPropertyEnumType, SecurityPropertyValue);
            }
        }

        #region Permission

        [JsonProperty("Perm")]
        [DatabaseField]
        public EntityPermission Permission
        {
            get { return _permission; }
            set
            {
                if (_permission == value)
                    return;

                _permission = value;

                // Every Can flag and its image read the permission, so each one is notified on a
                // change.
                NotifyOfPropertyChange("CanNone");
                NotifyOfPropertyChange("CanNoneImage");
                NotifyOfPropertyChange("CanRead");
                NotifyOfPropertyChange("CanReadImage");
                NotifyOfPropertyChange("CanUpdate");
                NotifyOfPropertyChange("CanUpdateImage");
                NotifyOfPropertyChange("CanCreate");
                NotifyOfPropertyChange("CanCreateImage");
                NotifyOfPropertyChange("CanDelete");
                NotifyOfPropertyChange("CanDeleteImage");
                NotifyOfPropertyChange("Permission");
            }
        }

        #endregion

        [JsonIgnore]
        public MetaModelFieldInfo SecurityPropertyFieldInfo
        {
            // Null when the domain type name has no class info in the meta model, because the
            // null-conditional stops the chain there; otherwise the field is looked up by the
            // field name.
            get { return NorrorelMetaModel.GetClassInfo(DomainTypeName)?.GetFieldInfo(SecurityPropertyFieldName); }
        }

        [JsonIgnore]
        public string SecurityPropertyObjectFieldName
        {
            // The translated text of the field's token, or null when there is no field info.
            get { return SecurityPropertyFieldInfo?.FieldToken.TokenTranslatedValue; }
        }

        /// <summary>
        /// Each of these five flags is true only in DependsOnForeignObjectPermissions mode and only
        /// for one exact digit string; e.g. that mode with value "8" makes only the Create flag
        /// true, and in any other mode all five are false.
        /// </summary>
        [JsonIgnore]
        public bool IsInheritedSecurityPropertyWhenHavingList
        {
            get { return Mode == SecurityPropertyMode.DependsOnForeignObjectPermissions ? SecurityPropertyValue == 1.ToString() : false; }
        }

        [JsonIgnore]
        public bool IsInheritedSecurityPropertyWhenHavingCreate
        {
            get { return Mode == SecurityPropertyMode.DependsOnForeignObjectPermissions ? SecurityPropertyValue == 8.ToString() : false; }
        }

        [JsonIgnore]
        public bool IsInheritedSecurityPropertyWhenHavingRead
        {
            get { return Mode == SecurityPropertyMode.DependsOnForeignObjectPermissions ? SecurityPropertyValue == 2.ToString() : false; }
        }

        [JsonIgnore]
        public bool IsInheritedSecurityPropertyWhenHavingUpdate
        {
            get { return Mode == SecurityPropertyMode.DependsOnForeignObjectPermissions ? SecurityPropertyValue == 4.ToString() : false; }
        }

        [JsonIgnore]
        public bool IsInheritedSecurityPropertyWhenHavingDelete
        {
            get { return Mode == SecurityPropertyMode.DependsOnForeignObjectPermissions ? SecurityPropertyValue == 16.ToString() : false; }
        }

        [JsonIgnore]
        public bool IsForAllInstances
        {
            get
            {
                // Either condition is enough: mode ForAllInstances, or the field name
                // "ForAllInstances" under any mode.
                return Mode == SecurityPropertyMode.ForAllInstances || SecurityPropertyFieldName == ForAllInstancesIdFieldName;
            }
        }

        [JsonIgnore]
        public bool AuthorizedOnId
        {
            // True when the field name equals the enum member name of
            // SecurityDataPermissionMode.EntityId, that is "EntityId".
            get { return SecurityPropertyFieldName == SecurityDataPermissionMode.EntityId.ToString(); }
        }

        [JsonIgnore]
        public bool IsForEnumValue
        {
            get { return Mode == SecurityPropertyMode.PerEnumValue; }
        }

        [JsonIgnore]
        public ForeignKeyIdAttribute SecurityPropertyAttribute
        {
            get
            {
                // Reflects the domain object type's property named by the field name and caches
                // its ForeignKeyIdAttribute on first read; a missing property or attribute gives
                // null, which is not cached, so later reads repeat the lookup.
                return _attribute ?? (_attribute = DomainType.DomainObjectType.GetProperty(SecurityPropertyFieldName)?.
                    GetAttribute<ForeignKeyIdAttribute>(false));
            }
        }

        [JsonIgnore]
        public NorrorelDomainType SecurityPropertyDomainType
        {
            get
            {
                // Entries for all instances or keyed on the entity id point at the entry's own
                // domain type; otherwise the domain type comes from the field's foreign object
                // type.
                if (Mode == SecurityPropertyMode.ForAllInstances || AuthorizedOnId)
                    return DomainType;
                else
                    return NorrorelDomainType.GetByType(SecurityPropertyFieldInfo?.ForeignObjectType);
            }
        }

        [JsonIgnore]
        public IListObject SecurityPropertyListObject
        {
            get
            {
                // All-instance entries have no single target, so null is returned; otherwise the
                // value parsed as an id (int.MinValue if it is not numeric) is passed to
                // GetListObject with the list object type of SecurityPropertyDomainType.
                if (Mode == SecurityPropertyMode.ForAllInstances)
                    return null;

                return GetListObject(SecurityPropertyDomainType.ListObjectType, SecurityPropertyValueAsInt);
            }
        }

        [JsonIgnore]
        public override string DisplayValue
        {
            get
            {
                // The branches are tried in order and the first true one wins; e.g. mode
                // ForAllInstances with field name "EntityId" shows the all-instances label, not
                // the list object's text.
                if (IsForAllInstances)
                {
                    return (string)NorrorelTranslateToken.Security_ForAllInstances;
                }
                else if (AuthorizedOnId)
                {
                    return SecurityPropertyListObject?.DisplayValue;
                }
                else if (IsInheritedSecurityPropertyWhenHavingCreate)
                {
                    return (string)NorrorelTranslateToken.Security_InheritWhenHavingCreate;
                }
                else if (IsInheritedSecurityPropertyWhenHavingRead)
                {
                    return (string)NorrorelTranslateToken.Security_InheritWhenHavingRead;
                }
                else if (IsInheritedSecurityPropertyWhenHavingUpdate)
                {
                    return (string)NorrorelTranslateToken.Security_InheritWhenHavingUpdate;
                }
                else if (IsInheritedSecurityPropertyWhenHavingDelete)
                {
                    // The delete inheritance case shows the full-rights label.
                    return (string)NorrorelTranslateToken.Security_InheritWhenHavingFull;
                }
                else if (IsForEnumValue)
                {
                    // Enum-mode entries show the enum value's text, and the final fallback shows
                    // the list object's text; either result can be null.
                    return SecurityPropertyEnumValue?.DisplayValue;
                }
                else
                {
                    return SecurityPropertyListObject?.DisplayValue;
                }
            }
        }

        #region Image

        [JsonIgnore]
        public NorrorelImage Image
        {
            get
            {
                // Falls back in order from the explicit override to the enum value's image, then
                // the target domain type's image, then the entry's own domain type's image; it is
                // null only when all of them are null.
                return OverrideImage ?? SecurityPropertyEnumValue?.Image ?? SecurityPropertyDomainType?.Image ?? DomainType?.Image;
            }
        }

        [JsonIgnore]
        public NorrorelImage OverrideImage
        {
            get { return _overridedImage; }
            set
            {
                // object.Equals handles null on either side, so clearing an override that is
                // already null raises nothing.
                if (Equals(_overridedImage, value))
                    return;

                _overridedImage = value;

                NotifyOfPropertyChange("Image");
                NotifyOfPropertyChange("OverrideImage");
            }
        }

        #region CanNone

        [JsonIgnore]
        public bool CanNone
        {
            // Exact equality, unlike the HasFlag checks below; e.g. Read combined with Update
            // gives CanNone false, while CanRead and CanUpdate are both true.
            get { return Permission == EntityPermission.None; }
        }

        #endregion

        #region CanRead

        [JsonIgnore]
        public bool CanRead
        {
            get { return Permission.HasFlag(EntityPermission.Read); }
        }

        #endregion

        #region CanUpdate

        [JsonIgnore]
        public bool CanUpdate
        {
            get { return Permission.HasFlag(EntityPermission.Update); }
        }

        #endregion

        #region CanCreate

        [JsonIgnore]
        public bool CanCreate
        {
            get { return Permission.HasFlag(EntityPermission.Create); }
        }

        #endregion

        #region CanDelete

        [JsonIgnore]
        public bool CanDelete
        {
            get { return Permission.HasFlag(EntityPermission.Delete); }
        }

        #endregion

        #region CanNoneImage

        [JsonIgnore]
        public NorrorelImage CanNoneImage
        {
            // Each image member maps its flag to a specific image when the flag is set and to
            // NorrorelImage.None when it is not; e.g. CanDelete true gives FullRights.
            get { return CanNone ? NorrorelImage.Unchecked : NorrorelImage.None; }
        }

        #endregion

        #region CanReadImage

        [JsonIgnore]
        public NorrorelImage CanReadImage
        {
            get { return CanRead ? NorrorelImage.View : NorrorelImage.None; }
        }

        #endregion

        #region CanUpdateImage

        [JsonIgnore]
        public NorrorelImage CanUpdateImage
        {
            get { return CanUpdate ? NorrorelImage.Save : NorrorelImage.None; }
        }

        #endregion

        #region CanCreateImage

        [JsonIgnore]
        public NorrorelImage CanCreateImage
        {
            get { return CanCreate ? NorrorelImage.PermissionCreate : NorrorelImage.None; }
        }

        #endregion

        #region CanDeleteImage

        [JsonIgnore]
        public NorrorelImage CanDeleteImage
        {
            get { return CanDelete ? NorrorelImage.FullRights : NorrorelImage.None; }
        }

        #endregion

        #endregion

        #region Desc

        /// <summary>
        /// Fixed label tokens for the permission columns that do not depend on the entry's state;
        /// CanDeleteDesc uses the full-rights token.
        /// </summary>
        [JsonIgnore]
        public NorrorelTranslateToken CanNoneDesc
        {
            get { return NorrorelTranslateToken.Security_None; }
        }
        [JsonIgnore]
        public NorrorelTranslateToken CanReadDesc
        {
            get { return NorrorelTranslateToken.Security_Read; }
        }
        [JsonIgnore]
        public NorrorelTranslateToken CanUpdateDesc
        {
            get { return NorrorelTranslateToken.Security_Update; }
        }
        [JsonIgnore]
        public NorrorelTranslateToken CanCreateDesc
        {
            get { return NorrorelTranslateToken.Security_Create; }
        }
        [JsonIgnore]
        public NorrorelTranslateToken CanDeleteDesc
        {
            get { return NorrorelTranslateToken.Security_Full; }
        }
        [JsonIgnore]
        public NorrorelTranslateToken CanListDesc
        {
            get { return NorrorelTranslateToken.Security_List; }
        }

        #endregion

        [JsonIgnore]
        public int HierarchicalId
        {
            // Only single-instance entries take part in the hierarchy; any other mode, or a list
            // object that is not IHierarchical, gives id 0.
            get { return Mode != SecurityPropertyMode.ForOneInstance ? 0 : (SecurityPropertyListObject as IHierarchical)?.HierarchicalId ?? 0; }
        }

        [JsonIgnore]
        public int? ParentId
        {
            // Null for other modes; for single-instance entries the parent comes from the list
            // object when that object is hierarchical.
            get { return Mode != SecurityPropertyMode.ForOneInstance ? null : (SecurityPropertyListObject as IHierarchical)?.ParentId; }
            set
            {
                // Compared against the computed parent, so assigning the current value does
                // nothing.
                if (ParentId == value)
                    return;

                // Writes through to the list object only in single-instance mode with a
                // hierarchical target; otherwise the value is dropped, although the notification
                // below is still raised.
                if (Mode == SecurityPropertyMode.ForOneInstance && SecurityPropertyListObject is IHierarchical)
                    (SecurityPropertyListObject as IHierarchical).ParentId = value;

                NotifyOfPropertyChange("ParentId");
            }
        }

        [JsonIgnore]
        public int SiblingPosition
        {
            get { return Mode != SecurityPropertyMode.ForOneInstance ? 0 : (SecurityPropertyListObject as IHierarchical)?.SiblingPosition ?? 0; }
            set
            {
                if (SiblingPosition == value)
                    return;

                // Same write-through rule as ParentId: the position is stored on the list object
                // and not on this entry.
                if (Mode == SecurityPropertyMode.ForOneInstance && SecurityPropertyListObject is IHierarchical)
                    (SecurityPropertyListObject as IHierarchical).SiblingPosition = value;

                NotifyOfPropertyChange("SiblingPosition");
            }
        }
    }
}
