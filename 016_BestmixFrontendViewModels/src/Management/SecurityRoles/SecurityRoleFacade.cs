/*
 * Wraps a SecurityRole and keeps a nested lookup of its security property permissions. The lookup
 * is keyed by domain type name, permission version name, security property field name and mode,
 * and each leaf is a list of PermissionRow objects linked into parent/child trees. Setting Value
 * rebuilds that lookup from the current Value and then raises ValueChanged, and so does each of
 * the two async mode setters. Listeners therefore read GetPermissions only after the rebuild. The
 * setters send their change through the application's API client before rebuilding.
 */
using Norrorel.Framework.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs.Common;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Enums;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Frontend.ViewModels.Management.SecurityRoles
{   
    public class SecurityRoleFacade
    {
        public event EventHandler ValueChanged;
        /// <summary>
        /// Null only until the constructor assigns Value; GetPermissions relies on it being built.
        /// </summary>
        private Dictionary<string, Dictionary<string, Dictionary<string, Dictionary<SecurityPropertyMode, List<PermissionRow>>>>>? _permissionLookup;
        SecurityRole _value;
        public SecurityRole Value
        {
            get => _value;
            set
            {
                this._value = value;
                // Rebuilt before the event is raised, so handlers see the permissions of the new
                // role.
                this._permissionLookup = CreatePermissionLookup();
                this.ValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public SecurityRoleFacade(SecurityRole securityRole) : base()
        {
            this.Value = securityRole;
        }
        
        public async Task SetSecurityPropertyMode(NorrorelDomainType domainType, string storedVersionName, string securityPropertyFieldName, PermissionMode mode)
        {
            // Item1 of the returned tuple is the mode currently in effect for this field.
            var currentMode = this.Value.GetSecurityPropertyMode(domainType, storedVersionName, securityPropertyFieldName);
            var inheritedMode_ifExists = EntityPermission.None;
            // Only a switch from Global to Custom carries the current permission along in the DTO;
            // every other transition sends EntityPermission.None. Single throws if the role has no
            // matching permission or more than one.
            if(currentMode.Item1 == SecurityPropertyMode.Global && mode.Mode == SecurityPropertyMode.Custom)
            {
                var currentPermission = this.Value.SecurityPropertyPermissions.Single(x => x.DomainTypeName == domainType.Name && x.PermissionVersionName == storedVersionName && x.SecurityPropertyFieldName == securityPropertyFieldName);
                inheritedMode_ifExists = currentPermission.Permission;
            }

            var dto = new SetSecurityPropertyModeDto(domainType.Name, storedVersionName, securityPropertyFieldName, mode.Mode, inheritedMode_ifExists);
            await NorrorelApplication.CurrentApplication.ApiClient.ExecuteFunction(NorrorelApiFunction.SetSecurityPropertyMode, this.Value, new FunctionArgument().WithJsonObject(dto));
            // Rebuilt after the awaited call, from whatever this.Value holds then; if the call
            // throws, neither the rebuild nor the event happens.
            this._permissionLookup = CreatePermissionLookup();
            this.ValueChanged?.Invoke(this, EventArgs.Empty);
        }

        public async Task SetAuthorizationMode(SecurityDataPermissionMode dataPermissionMode, string domainTypeName)
        {
            await NorrorelApplication.CurrentApplication.ApiClient.ExecuteFunction(NorrorelApiFunction.SetDomainTypeDataPermissionMode, this.Value, new SetDomainTypeDataPermissionModeArg(dataPermissionMode, domainTypeName));
            this._permissionLookup = CreatePermissionLookup();
            this.ValueChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Groups the role's SecurityPropertyPermissions four levels deep; GroupBy keys are
        /// distinct within a level, so each Add gets a fresh key.
        /// </summary>
        private Dictionary<string, Dictionary<string, Dictionary<string, Dictionary<SecurityPropertyMode, List<PermissionRow>>>>> CreatePermissionLookup()
        {
            var dic = new Dictionary<string, Dictionary<string, Dictionary<string, Dictionary<SecurityPropertyMode, List<PermissionRow>>>>>();

            foreach(var domainTypeGroup in this.Value.SecurityPropertyPermissions
                    .GroupBy(x => x.DomainTypeName))
            {
                var domainDic = new Dictionary<string, Dictionary<string, Dictionary<SecurityPropertyMode, List<PermissionRow>>>>();
                dic.Add(domainTypeGroup.Key, domainDic);

                foreach (var versionGroup in domainTypeGroup
                    .GroupBy(x => x.PermissionVersionName))
                {
                    var versionDic = new Dictionary<string, Dictionary<SecurityPropertyMode, List<PermissionRow>>>();
                    domainDic.Add(versionGroup.Key, versionDic);

                    foreach (var securityFieldGroup in versionGroup
                        .GroupBy(x => x.SecurityPropertyFieldName))
                    {

                        var fieldDic = new Dictionary<SecurityPropertyMode, List<PermissionRow>>();
                        versionDic.Add(securityFieldGroup.Key, fieldDic);

                        foreach (var modeGroup in securityFieldGroup
                            .GroupBy(x => x.Mode))
                        {
                            List<PermissionRow>? permissionRows = null;
                            // List-mode rows drop those flagged
                            // IsInheritedSecurityPropertyWhenHavingList and sort by
                            // SecurityPropertyValue parsed as an integer, so values "10" and "2"
                            // come out as 2 then 10; a non-numeric value makes int.Parse throw.
                            if (modeGroup.Key == SecurityPropertyMode.List)
                            {
                                permissionRows = modeGroup
                                    .Where(x => !x.IsInheritedSecurityPropertyWhenHavingList)
                                    .Select(x => new PermissionRow(x))
                                    .OrderBy(r => int.Parse(r.InnerPermission.SecurityPropertyValue))
                                    .ToList();

                            }
                            else
                            {
                                // Other modes sort by ParentId then SiblingPosition; rows with a
                                // null ParentId come first, as the default comparer orders null
                                // before any value.
                                permissionRows = modeGroup
                                    .Select(x => new PermissionRow(x))
                                    .OrderBy(x => x.ParentId)
                                    .ThenBy(x => x.SiblingPosition)
                                    .ToList();
                            }                            

                            // ToDictionary throws if two rows share a HierarchicalId.
                            var permissionRowlookup = permissionRows.ToDictionary(x => x.HierarchicalId);

                            // Children lists are keyed by parent id; root rows (null ParentId) are
                            // left out since they have no parent to attach to.
                            var permissionChildren = permissionRows
                                        .GroupBy(x => x.ParentId)
                                        .Where(x => x.Key.HasValue)
                                        .ToDictionary(x => x.Key!.Value, x => x.ToList());

                            // Parent and children are looked up only among rows of this same mode
                            // group, never across modes or fields.
                            foreach (var permissionRow in permissionRows)
                            {
                                if (permissionRow.ParentId.HasValue)
                                { permissionRow.Parent = permissionRowlookup.GetValueForKey(permissionRow.ParentId.Value); }

                                permissionRow.Children = permissionChildren.GetValueForKey(permissionRow.HierarchicalId);
                            }
                            fieldDic.Add(modeGroup.Key, permissionRows);                            
                        }
                    }
                }
            }

            return dic;
        }

        public List<PermissionRow>? GetPermissions(NorrorelDomainType domainType, string permissionVersion, string securityPropertyFieldName, SecurityPropertyMode mode)
        {
            // Walks the four levels in order and returns null as soon as a level has no entry,
            // e.g. for an unknown domain type name.
            var domaindic = this._permissionLookup!.GetValueForKey(domainType.Name);
            if(domaindic == null) return null;

            var versiondic = domaindic.GetValueForKey(permissionVersion);
            if(versiondic == null) return null;

            var securityFielddic = versiondic.GetValueForKey(securityPropertyFieldName);
            if(securityFielddic == null) return null;

            return securityFielddic.GetValueForKey(mode);
        }
    }
}
