/*
 * Brings a security role's functional permissions and security property permissions in line with
 * the permissions and domain types the application currently defines, changing the role in place.
 * Functional permissions are pruned and filled in from the permission enumeration. Property
 * permissions are built per domain type in one of three forms: one entry per entity id, a single
 * for-all-instances entry, or entries per security property field and permission version. Per-id
 * and foreign-key entries get their objects from the list object server cache given to the
 * constructor. Each new entry is inserted only when its value is absent, and
 * AddMissingSecurityPropertyPermissions re-sorts the whole collection at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Backend.Repositories;
using Norrorel.Framework.Backend.ServerCache;
using Norrorel.Framework.Blobs.Common;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Security;

namespace Norrorel.Framework.Backend.FunctionExecutors.SecurityRoles
{
    public class SecurityRoleHelper
    {
        /// <summary>
        /// Supplies the complete object lists of a type when entries are made per entity id or per
        /// foreign object in Explicit mode.
        /// </summary>
        private readonly IListObjectServerCache _listObjectServerCache;
        
        public SecurityRoleHelper(IListObjectServerCache listObjectServerCache)
        {
            _listObjectServerCache = listObjectServerCache;
        }
        
        
        /// <summary>
        /// Makes the role's functional permission names match the application's permission set,
        /// excluding permissions whose mode is FunctionalityDescribesQuery. Stale names are removed
        /// and missing ones are added as not allowed. For example, a role holding A, B and X
        /// against an application set of A, B and C loses X and gains C with Allowed false.
        /// </summary>
        public void AddMissingFunctionPermissions(ISecurityRole role)
        {
            // A snapshot of the names taken before any change, so both loops can change the live
            // collection without breaking their enumeration. Each stale name being removed must
            // match exactly one entry, because Single throws when it finds several.
            var existingPermissions = new HashSet<string>(role.FunctionalPermissions.Select(x => x.PermissionName));
            var applicationPermissions = new HashSet<string>(NorrorelFunctionPermission.GetAll().Where(x => x.Mode != ApiFunctionPermissionMode.FunctionalityDescribesQuery).Select(x => x.Name));

            foreach (var exist in existingPermissions)
            {
                if (!applicationPermissions.Contains(exist))
                    role.FunctionalPermissions.Remove(role.FunctionalPermissions.Single(x => x.PermissionName == exist));
            }

            foreach (var app in applicationPermissions)
            {
                if(!existingPermissions.Contains(app))
                    role.FunctionalPermissions.Add(new FunctionPermission() {PermissionName = app ,Allowed = false});
            }

            // Only a new role gets ShowPrices switched on, and the ShowPrices entry added just
            // above is already present at this point. An existing role keeps its stored value.
            if (role.IsNew)
            {
                var showPricesPermission = role.FunctionalPermissions.FirstOrDefault(p => p.Enum.Name == NorrorelFunctionPermission.ShowPrices.Name);
                if (showPricesPermission != null)            
                    showPricesPermission.Allowed = true;                
            }
        }

        /// <summary>
        /// Runs the per-type sync for every application category's domain types that are shown in
        /// security and take data permissions. The calls are awaited one after another because they
        /// all change the same role collection.
        /// </summary>
        public async Task AddMissingSecurityPropertyPermissions(ISecurityRole role, NorrorelSecurityRolePermissionOption permissionOption,bool applyDependsOnForeignObjectPermissionsDefault, int startIndex = 0)
        {
            foreach (var category in NorrorelDomainCategory.GetAllApplicationCategories())
            {
                foreach (var domainType in NorrorelDomainType.GetDomainTypesForDomainCategory(category).Where(d => !d.IgnoreDataPermission && d.ShowInSecurity))
                {
                    await AddMissingSecurityPropertyPermissionForDomainType(role, startIndex, domainType, permissionOption, applyDependsOnForeignObjectPermissionsDefault);
                }
            }
            // Swaps in a fresh collection ordered by display sequence, field name, sibling
            // position and value. Values are strings, so id "10" sorts before id "2".
            role.SecurityPropertyPermissions = new SecurityPropertyPermissionCollection(role.SecurityPropertyPermissions.OrderBy(x => x.DomainType?.DisplaySequence).ThenBy(x => x.SecurityPropertyFieldName).ThenBy(x => x.SiblingPosition).ThenBy(x => x.SecurityPropertyValue));
        }

        /// <summary>
        /// Adds the missing property permissions of one domain type. The requested option sets a
        /// default level, and the type's data permission mode then picks per-id entries, a single
        /// for-all-instances entry, or per-field entries.
        /// </summary>
        public async Task AddMissingSecurityPropertyPermissionForDomainType(ISecurityRole role, 
            int startIndex, NorrorelDomainType domainType,
            NorrorelSecurityRolePermissionOption permissionOption,
            bool applyDependsOnForeignObjectPermissionsDefault)
        {
                    // NoRights leaves the level at None. MinimalRights also keeps None but sets
                    // the flag that makes new entries take the class or field default permission.
                    // ReadRights and FullRights set Read and Full.
                    EntityPermission defaultPermissionLevel = EntityPermission.None;
                    bool forceInheritanceModeOnRead = false;
                    // Matches on the option's Name string, so each option's Name has to equal its
                    // static member name for a case to hit.
                    switch (permissionOption.Name)
                    {
                        case nameof(NorrorelSecurityRolePermissionOption.NoRights):
                            break;
                        case nameof(NorrorelSecurityRolePermissionOption.MinimalRights):
                            forceInheritanceModeOnRead = true;
                            break;
                        case nameof(NorrorelSecurityRolePermissionOption.ReadRights):
                            defaultPermissionLevel = EntityPermission.Read;
                            break;
                        case nameof(NorrorelSecurityRolePermissionOption.FullRights):
                            defaultPermissionLevel = EntityPermission.Full;
                            break;
                        default:
                            // Any other option stops processing before the role is touched.
                            throw new ArgumentOutOfRangeException();
                    }
                    // Per-id handling is considered only when the type supports EntityId and the
                    // role's own override, or the type's default when the role has none, includes
                    // EntityId.
                    if (domainType.PossibleDataPermissionModes.HasFlag(SecurityDataPermissionMode.EntityId) && (role.NonDefaultDomainTypePermissionModes[domainType.Name]?.Value ?? domainType.DefaultDataPermissionMode).HasFlag(SecurityDataPermissionMode.EntityId))
                    {
                        // Item1 is the resolved mode and Item2 tells whether the role already
                        // declares one. An undeclared mode is written back, so the role records it
                        // explicitly from then on.
                        var declaredDataPermissionMode = role.GetDomainTypeDataPermissionMode(domainType);

                        if (!declaredDataPermissionMode.Item2) //Set as default - even when default maps to none
                            role.SetDomainTypeDataPermissionMode(domainType, declaredDataPermissionMode.Item1);

                        // If the resolved mode lacks EntityId, the code falls through to the
                        // property handling below.
                        if (declaredDataPermissionMode.Item1.HasFlag(SecurityDataPermissionMode.EntityId))
                        {
                            // Fetches every object of the type with only the always-available
                            // fields, because only Id is read here.
                            var allOrQualifiedObjectsOfType = await _listObjectServerCache.Cache(domainType.ListObjectType, null,
                                null, false, EntityFieldMode.OnlyAlwaysAvailableFieldsWithoutDescriptions);
                            // With the exclusion flag set, objects with id 0 or below, such as -1,
                            // get no per-id entry.
                            var objectsToStore = domainType.ExcludeSystemEntitiesForPermissionPerId ? allOrQualifiedObjectsOfType.Where(l => l.Id > 0).ToList() : allOrQualifiedObjectsOfType;   
                            
                            // The ids already present are collected once, so existing entries and
                            // their permissions are left untouched.
                            var existingIds = new HashSet<string>(role.SecurityPropertyPermissions
                                .Where(x => x.DomainTypeName == domainType.Name && x.SecurityPropertyFieldName == SecurityDataPermissionMode.EntityId.ToString())
                                .Select(x => x.SecurityPropertyValue));

                            foreach (var l in objectsToStore)
                            {
                                //Create the permission with every existing ID
                                var domainTypeId = new SecurityPropertyPermission()
                                {
                                    Mode = SecurityPropertyMode.Explicit,
                                    SecurityPropertyValue = l.Id.ToString(),
                                    SecurityPropertyFieldName = SecurityDataPermissionMode.EntityId.ToString(),
                                    DomainTypeName = domainType.Name,
                                    Permission = defaultPermissionLevel,
                                    PermissionVersionName = SecurityPropertyPermission.NoVersion
                                };
                                // The role may adjust each candidate entry, and this is called
                                // even for candidates discarded next because their id already
                                // exists.
                                role.ProcessDefaultPermissionOnId(domainType, l, domainTypeId);
                                // Inserting at one fixed index pushes earlier inserts back. With
                                // startIndex 0, ids 1, 2 and 3 end up in the order 3, 2, 1 until
                                // the final sort.
                                if (!existingIds.Contains(domainTypeId.SecurityPropertyValue))
                                    role.SecurityPropertyPermissions.Insert(startIndex, domainTypeId);
                            }

                            // In per-id mode, every entry of this type whose field is not EntityId
                            // is dropped, leaving the type with only its per-id entries.
                            var existingPermissionsToRemove = role.SecurityPropertyPermissions
                                .Where(x => x.DomainTypeName == domainType.Name && x.SecurityPropertyFieldName != SecurityDataPermissionMode.EntityId.ToString()).ToList();
                            if(existingPermissionsToRemove.Any())
                                role.SecurityPropertyPermissions.RemoveRange(existingPermissionsToRemove);
                            // Leaves before ProcessDefaultPermissions, which runs only on the
                            // property path.
                            return;
                        }
                    }
                    var classInfo = NorrorelMetaModel.GetClassInfo(domainType.DomainObjectType);
                    var fieldInfos = classInfo.GetSecurityProperties().ToList();

                    // A type with no security properties gets a single ImplicitFixed
                    // for-all-instances entry. SingleOrDefault throws if the role already holds
                    // more than one such entry for the type.
                    if (fieldInfos.IsNullOrEmpty())
                    {
                        var forAllInstance = role.SecurityPropertyPermissions.SingleOrDefault(x => x.DomainType == domainType &&
                                                                                           x.SecurityPropertyFieldName == SecurityPropertyPermission.ForAllInstancesIdFieldName);
                        if (forAllInstance == null)
                            role.SecurityPropertyPermissions.Add(new SecurityPropertyPermission()
                            {
                                SecurityPropertyValue = SecurityPropertyPermission.ForAllInstances,
                                Mode = SecurityPropertyMode.ImplicitFixed,
                                SecurityPropertyFieldName = SecurityPropertyPermission.ForAllInstancesIdFieldName,
                                DomainTypeName = domainType.Name,
                                Permission = forceInheritanceModeOnRead ? classInfo.DefaultPermission : defaultPermissionLevel,
                                PermissionVersionName = SecurityPropertyPermission.NoVersion
                            });
                        // Returns without calling ProcessDefaultPermissions, as the per-id branch
                        // does.
                        return;
                    }
                    else
                    {
                        // A versioned type gets one pass per permission version. A version is
                        // named after the enum values of its version properties.
                        if (domainType.DomainObjectType.Is<IHasPermissionVersion>())
                        {
                            var permissionVersionFields = classInfo.GetSecurityPermissionVersionProperties().ToList();
                            // Keyed by version level, and two properties on the same level make
                            // ToDictionary throw. The first entry is the lowest level.
                            var permissionVersionAllowedValues = permissionVersionFields
                                .OrderBy(x => x.PermissionVersionPropertyLevel)
                                .ToDictionary(x => x.PermissionVersionPropertyLevel,
                                    x => NorrorelEnum.GetAll(x.PermissionVersionPropertyType).Select(e => e.Name));
                            var combinationValues = new List<string>();

                            // A single level uses its enum names as they are. Several levels are
                            // combined through CartesianStringJoin with "|" as the separator. A
                            // versioned type with no version property makes First throw.
                            if (permissionVersionAllowedValues.Count == 1)
                            {
                                combinationValues.AddRange(permissionVersionAllowedValues.First().Value);
                            }
                            else
                            {
                                //Everything together!
                                combinationValues.AddRange(permissionVersionAllowedValues.First().Value.CartesianStringJoin("|",
                                    permissionVersionAllowedValues.Skip(1).Select(l => l.Value).ToArray()));

                            }

                            // Each version receives only the fields that apply to it, and the
                            // version name is stored on every entry it creates.
                            foreach (var permissionVersion in combinationValues)
                            {
                                await ProcessSecurityProperties(role, startIndex, domainType, defaultPermissionLevel,
                                    forceInheritanceModeOnRead, fieldInfos.Where(f => f.IsSecurityPropertyForVersion(permissionVersion)).ToList(), permissionVersion, applyDependsOnForeignObjectPermissionsDefault);
                                
                            }
                        }
                        else
                        {
                            // An unversioned type processes all its fields under NoVersion.
                            await ProcessSecurityProperties(role, startIndex, domainType, defaultPermissionLevel,
                                forceInheritanceModeOnRead, fieldInfos, SecurityPropertyPermission.NoVersion, applyDependsOnForeignObjectPermissionsDefault);
                        }
                    }
                    // Reached only on the property path, after entries for every version have been
                    // inserted.
                    role.ProcessDefaultPermissions(domainType.Name);
                }

        /// <summary>
        /// Inserts the missing entries for each field according to that field's mode on the role.
        /// The parameter applySystemDefaultPermission carries the caller's MinimalRights flag, and
        /// the field defaults it selects are the ones used for new entries.
        /// </summary>
        private async Task ProcessSecurityProperties(ISecurityRole role, int startIndex, NorrorelDomainType domainType,
            EntityPermission defaultPermissionLevel, bool applySystemDefaultPermission, 
            IEnumerable<MetaModelFieldInfo> fieldInfos, string versionName, bool applyDependsOnForeignObjectPermissionsDefault)
        {
            // A separate local flag is set only when there is exactly one field and the level is
            // Read. For example, ReadRights with one field gives Read on every depends-on entry,
            // while two fields fall back to the matrix or None.
            var forceInheritanceModeOnRead = fieldInfos.Count() == 1 && defaultPermissionLevel == EntityPermission.Read;
            foreach (var fieldInfo in fieldInfos)
                    {
                        var securityPropertyType = fieldInfo.ForeignObjectType;
                        // Built for each field from entries matching this type, version and field,
                        // so values already present are skipped.
                        var existingIds = new HashSet<string>(role.SecurityPropertyPermissions
                            .Where(x => x.DomainTypeName == domainType.Name && x.PermissionVersionName == versionName && x.SecurityPropertyFieldName == fieldInfo.FieldName)
                            .Select(x => x.SecurityPropertyValue));

                        // The bool tells whether the role declares this field's mode. An
                        // undeclared mode is stored on the role before entries are built.
                        var (mode, foo) = role.GetSecurityPropertyMode(domainType, versionName, fieldInfo.FieldName);

                        if (!foo) //This is not declared (is considered the declared reference value) --> YOu also get auto declaration when the property has been added --> 
                            role.SetSecurityPropertyMode(domainType, versionName, fieldInfo.FieldName, mode);

                        // Explicit mode makes one entry per foreign object of the field's type.
                        if (mode == SecurityPropertyMode.Explicit)
                        {
                            var fkObjects =
                                await _listObjectServerCache.Cache(securityPropertyType, null,
                                    null, false, EntityFieldMode.OnlyAlwaysAvailableFieldsWithoutDescriptions);
                            // && binds tighter than ||, so either a CustomerId field on an
                            // IHasCustomerId type or a StatusId field on an IHasStatusId type
                            // qualifies. Both drop the object with id -1.
                            if (fieldInfo.FieldName == nameof(IHasCustomerId.CustomerId) &&
                                domainType.DomainObjectType.Is<IHasCustomerId>() ||
                                fieldInfo.FieldName == nameof(IHasStatusId.StatusId) &&
                                domainType.DomainObjectType.Is<IHasStatusId>())
                                fkObjects = fkObjects.Where(o => o.Id != -1).ToList();

                            // Foreign objects that carry a domain type are kept only when it is
                            // this type. Otherwise, objects with a sub type are narrowed to the
                            // field's ForDomainSubTypeName, and only when that name is set.
                            if (securityPropertyType.Is<IHasDomainType>())
                                fkObjects = fkObjects.Where(x =>
                                    ((IHasDomainType) x).DomainTypeName == domainType.Name).ToList();
                            else if (securityPropertyType.Is<IHasDomainSubType>() &&
                                     !string.IsNullOrEmpty(fieldInfo.ForDomainSubTypeName))
                            {
                                // This filter stays lazy and is enumerated once by the loop below.
                                fkObjects = fkObjects.Where(x =>
                                    ((IHasDomainSubType) x).DomainSubTypeName == fieldInfo.ForDomainSubTypeName);
                            }

                            // Under MinimalRights, every entry created here takes the field's
                            // default permission, and otherwise the chosen level.
                            foreach (var fkObject in fkObjects)
                            {
                                var secprop = new SecurityPropertyPermission()
                                {
                                    Mode = SecurityPropertyMode.Explicit,
                                    SecurityPropertyValue = fkObject.Id.ToString(),
                                    SecurityPropertyFieldName = fieldInfo.FieldName,
                                    DomainTypeName = domainType.Name,
                                    Permission = applySystemDefaultPermission ? fieldInfo.DefaultPermission : defaultPermissionLevel,
                                    PermissionVersionName = versionName
                                };
                                if (!existingIds.Contains(secprop.SecurityPropertyValue))
                                    role.SecurityPropertyPermissions.Insert(startIndex, secprop);
                            }
                        }
                        else if (mode == SecurityPropertyMode.PerEnumValue)
                        {
                            // PerEnumValue mode makes one entry per value name of the field's enum
                            // type.
                            var enumValues = NorrorelEnum.GetAll(fieldInfo.SecurityPropertyEnumType);

                            foreach (var enumValue in enumValues)
                            {
                                var secprop = new SecurityPropertyPermission()
                                {
                                    Mode = SecurityPropertyMode.PerEnumValue,
                                    SecurityPropertyValue = enumValue.Name,
                                    SecurityPropertyFieldName = fieldInfo.FieldName,
                                    DomainTypeName = domainType.Name,
                                    Permission = applySystemDefaultPermission ? fieldInfo.DefaultPermission : defaultPermissionLevel,
                                    PermissionVersionName = versionName
                                };
                                if (!existingIds.Contains(secprop.SecurityPropertyValue))
                                    role.SecurityPropertyPermissions.Insert(startIndex, secprop);
                            }
                        }
                        else if (mode == SecurityPropertyMode.ImplicitFixed)
                        {
                            // ImplicitFixed mode makes a single for-all-instances entry for the
                            // field.
                            var secprop = new SecurityPropertyPermission()
                            {
                                Mode = SecurityPropertyMode.ImplicitFixed,
                                SecurityPropertyValue = SecurityPropertyPermission.ForAllInstances,
                                SecurityPropertyFieldName = fieldInfo.FieldName,
                                DomainTypeName = domainType.Name,
                                Permission = applySystemDefaultPermission ? fieldInfo.DefaultPermission : defaultPermissionLevel,
                                PermissionVersionName = versionName
                            };
                            if (!existingIds.Contains(secprop.SecurityPropertyValue))
                                role.SecurityPropertyPermissions.Insert(startIndex, secprop);                        
                        }
                        else if (mode == SecurityPropertyMode.DependsOnForeignObjectPermissions)
                        {
                            // Uses the field's own matrix when it has one. Otherwise it builds a
                            // matrix from what SecurityHelper grants for read, update, create and
                            // delete on the type.
                            var defaultMatrix = fieldInfo.DependsOnForeignObjectPermissionsDefault ?? new DependsOnForeignObjectPermissionsMatrix(
                                SecurityHelper.AssignSystemGrantedCreateDeletePermission(domainType, EntityPermission.Read),
                                SecurityHelper.AssignSystemGrantedCreateDeletePermission(domainType, EntityPermission.Update),
                                SecurityHelper.AssignSystemGrantedCreateDeletePermission(domainType, EntityPermission.Create),
                                SecurityHelper.AssignSystemGrantedCreateDeletePermission(domainType, EntityPermission.Delete));

                            // Four entries are made, with the values "2", "4", "8" and "16" paired
                            // with read, update, create and delete, and each is skipped if its
                            // value already exists. The delete entry takes the matrix's
                            // PermissionWhenHavingFull.
                            var secpropRead = new SecurityPropertyPermission()
                            {
                                Mode = SecurityPropertyMode.DependsOnForeignObjectPermissions,
                                SecurityPropertyValue = 2.ToString(),
                                SecurityPropertyFieldName = fieldInfo.FieldName,
                                DomainTypeName = domainType.Name,
                                Permission = GetDefaultPermission(forceInheritanceModeOnRead, applyDependsOnForeignObjectPermissionsDefault, defaultMatrix.PermissionWhenHavingRead),
                                PermissionVersionName = versionName
                            };
                            if (!existingIds.Contains(secpropRead.SecurityPropertyValue))
                                role.SecurityPropertyPermissions.Insert(startIndex, secpropRead);

                            var secpropUpdate = new SecurityPropertyPermission()
                            {
                                Mode = SecurityPropertyMode.DependsOnForeignObjectPermissions,
                                SecurityPropertyValue = 4.ToString(),
                                SecurityPropertyFieldName = fieldInfo.FieldName,
                                DomainTypeName = domainType.Name,
                                Permission = GetDefaultPermission(forceInheritanceModeOnRead, applyDependsOnForeignObjectPermissionsDefault, defaultMatrix.PermissionWhenHavingUpdate),
                                PermissionVersionName = versionName
                            };
                            if (!existingIds.Contains(secpropUpdate.SecurityPropertyValue))
                                role.SecurityPropertyPermissions.Insert(startIndex, secpropUpdate);

                            var secpropCreate = new SecurityPropertyPermission()
                            {
                                Mode = SecurityPropertyMode.DependsOnForeignObjectPermissions,
                                SecurityPropertyValue = 8.ToString(),
                                SecurityPropertyFieldName = fieldInfo.FieldName,
                                DomainTypeName = domainType.Name,
                                Permission = GetDefaultPermission(forceInheritanceModeOnRead, applyDependsOnForeignObjectPermissionsDefault, defaultMatrix.PermissionWhenHavingCreate),
                                PermissionVersionName = versionName
                            };
                            if (!existingIds.Contains(secpropCreate.SecurityPropertyValue))
                                role.SecurityPropertyPermissions.Insert(startIndex, secpropCreate);

                            var secpropDelete = new SecurityPropertyPermission()
                            {
                                Mode = SecurityPropertyMode.DependsOnForeignObjectPermissions,
                                SecurityPropertyValue = 16.ToString(),
                                SecurityPropertyFieldName = fieldInfo.FieldName,
                                DomainTypeName = domainType.Name,
                                Permission = GetDefaultPermission(forceInheritanceModeOnRead, applyDependsOnForeignObjectPermissionsDefault, defaultMatrix.PermissionWhenHavingFull),
                                PermissionVersionName = versionName
                            };
                            if (!existingIds.Contains(secpropDelete.SecurityPropertyValue))
                                role.SecurityPropertyPermissions.Insert(startIndex, secpropDelete);

                        }
                        else
                        {
                            // Any mode other than the four handled above throws a Security-coded
                            // NorrorelException that names the field's default mode.
                            throw new NorrorelException(NorrorelExceptionCode.Security, $"Unknown securityPropertyMode : {fieldInfo.SecurityPropertyDefaultMode}");
                        }
                    }
        }


        /// <summary>
        /// Read wins when the single-field Read case applies. Otherwise the matrix permission is
        /// used when depends-on defaults are requested, and None in all other cases. For example,
        /// (false, true, Update) returns Update and (false, false, Update) returns None.
        /// </summary>
        public EntityPermission GetDefaultPermission(bool forceInheritanceModeOnRead, bool applyDependsOnForeignObjectPermissionsDefault,
            EntityPermission defaultMatrixPermission)
        {
            return forceInheritanceModeOnRead ? EntityPermission.Read : applyDependsOnForeignObjectPermissionsDefault ? defaultMatrixPermission : EntityPermission.None;
        }
    }
}
