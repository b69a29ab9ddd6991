/*
 * Builds the permission entries shown for one domain type under one stored version of a security
 * role, and tracks which entry is selected. The constructor stores the type, role and version
 * name, then calls SetPropertyPermissions. That method fills PropertyViewModels in one of three
 * shapes: a single entity-id entry; a single type-wide entry when no security property applies to
 * the version; or one entry per security property, each with its own permission modes.
 * SelectedTabChanged reports the current selection to the parent DomainTypePermissionsViewModel.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs.Common;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.TranslateTokens;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Frontend.ViewModels.Management.SecurityRoles
{
    public class VersionPermissionsViewModel : ViewModelBase
    {
        /// <summary>
        /// The parent gets the selection in SelectedTabChanged and is also passed to every
        /// PropertyPermissionsViewModel built here.
        /// </summary>
        private DomainTypePermissionsViewModel LogicalParent { get; }
        public NorrorelDomainType DomainType { get; }
        public SecurityRoleFacade SecurityRole { get; }
        public string StoredVersionName { get; }
        private List<PropertyPermissionsViewModel> _propertyViewModels = new List<PropertyPermissionsViewModel>();
        /// <summary>
        /// Notification is raised only when a different list instance is assigned.
        /// SetPropertyPermissions changes the existing list in place with Clear and AddRange, and
        /// that raises nothing through this property.
        /// </summary>
        public List<PropertyPermissionsViewModel> PropertyViewModels { get => _propertyViewModels; set
            {
                if (Equals(_propertyViewModels, value)) return;
                _propertyViewModels = value;
                OnPropertyChanged();
            }
        }
        
        private PropertyPermissionsViewModel _selectedPropertyViewModel;
        public PropertyPermissionsViewModel SelectedPropertyViewModel { get => _selectedPropertyViewModel; set
            {
                if (Equals(_selectedPropertyViewModel, value)) return;
                _selectedPropertyViewModel = value;
                OnPropertyChanged();
            }
        }
        public VersionPermissionsViewModel(NorrorelDomainType domainType, SecurityRoleFacade securityRole, string storedVersionName, DomainTypePermissionsViewModel logicalParent)
        {
            LogicalParent = logicalParent;
            DomainType = domainType;
            SecurityRole = securityRole;
            StoredVersionName = storedVersionName;
            SetPropertyPermissions(logicalParent);
        }

        /// <summary>
        /// The value passed on can be null, for example when the list was left empty because
        /// SecurityRole was null.
        /// </summary>
        public void SelectedTabChanged()
        {
            LogicalParent.NotifyPropertyPermissionsViewModelActivated(SelectedPropertyViewModel);
        }

        public override object GetView(object context = null) => null;

        /// <summary>
        /// With a null SecurityRole, no entries are added, so the list ends empty and the selection
        /// becomes null.
        /// </summary>
        void SetPropertyPermissions(DomainTypePermissionsViewModel logicalParent)
        {
            PropertyViewModels.Clear();
            var securityPixs = new List<PropertyPermissionsViewModel>();
            
            if (SecurityRole != null)
            {
                if (DomainType.PossibleDataPermissionModes.HasFlag(SecurityDataPermissionMode.EntityId))
                {
                    // Entity-id mode is chosen when the role's override for this type includes
                    // EntityId, or when there is no override (a null value) and the type's default
                    // includes EntityId. If an override exists but lacks EntityId, the code falls
                    // through to the property list even when the default has EntityId.
                    if (SecurityRole.Value.NonDefaultDomainTypePermissionModes[DomainType.Name]?.Value.HasFlag(SecurityDataPermissionMode.EntityId) == true ||
                        SecurityRole.Value.NonDefaultDomainTypePermissionModes[DomainType.Name]?.Value == null && DomainType.DefaultDataPermissionMode.HasFlag(SecurityDataPermissionMode.EntityId))
                    {
                        // This single mode uses NoVersion instead of StoredVersionName, and the
                        // EntityId name as its field name, so the entry is not tied to the
                        // version.
                        var pix = new PermissionMode(SecurityRole, DomainType, SecurityPropertyPermission.NoVersion, SecurityDataPermissionMode.EntityId.ToString(), SecurityPropertyMode.NotSet, NorrorelTranslateToken.Empty);
                        securityPixs.Add(new PropertyPermissionsViewModel(SecurityRole, DomainType, SecurityPropertyPermission.NoVersion, SecurityDataPermissionMode.EntityId.ToString(), DomainType.TranslateToken, new List<PermissionMode> { pix}, logicalParent));
                        // This early return skips the selection at the end, so the single
                        // entity-level entry is selected here.
                        PropertyViewModels.AddRange(securityPixs);
                        // Selecting here is required because the return below skips the selection
                        // at the end of the method.
                        SelectedPropertyViewModel = PropertyViewModels.FirstOrDefault();
                        return;
                    }
                    
                }
                // Only security properties that apply to StoredVersionName are kept. Ordering by
                // SecurityTabDisplaySequence sets the order of the resulting entries.
                var properties = NorrorelMetaModel.GetClassInfo(DomainType).GetSecurityProperties().
                                     Where(p => p.IsSecurityPropertyForVersion(StoredVersionName)).
                        OrderBy(p => p.SecurityTabDisplaySequence).ToList();
                if (properties.Count == 0)
                {
                    // The fallback entry covers the whole type. It uses the
                    // ForAllInstancesIdFieldName, ForAllInstances mode and NoVersion.
                    var pix = new PermissionMode(SecurityRole, DomainType, SecurityPropertyPermission.NoVersion, SecurityPropertyPermission.ForAllInstancesIdFieldName, SecurityPropertyMode.ForAllInstances, NorrorelTranslateToken.Empty);
                    securityPixs.Add(new PropertyPermissionsViewModel(SecurityRole, DomainType, SecurityPropertyPermission.NoVersion, SecurityPropertyPermission.ForAllInstancesIdFieldName, DomainType.TranslateToken, new List<PermissionMode> { pix }, logicalParent));
                }
                else
                    foreach (var property in properties)
                    {
                        var availablePixs = new List<PermissionMode>();
                        // The checks below are independent, so one property can collect modes from
                        // several branches. For example, a foreign-object property whose default
                        // is InheritFromForeignInstance ends with three modes: all entities, per
                        // entity and inheritance.
                        if (property.IsSecurityPropertyForEnum)
                        {
                            availablePixs.Add(new PermissionMode(SecurityRole, DomainType, StoredVersionName, property.FieldName, SecurityPropertyMode.ForAllInstances, BestmixToken.UiLabel_Security_ForAllTypes));
                            availablePixs.Add(new PermissionMode(SecurityRole, DomainType, StoredVersionName, property.FieldName, SecurityPropertyMode.ForInstanceAssignment, BestmixToken.UiLabel_Security_PerType));
                        }
                        if (property.ForeignObjectType != null)
                        {
                            var foreignEntityType = NorrorelDomainType.GetByType(property.ForeignObjectType);
                            // The labels take the foreign type's plural or singular token, so the
                            // text names the referenced entity.
                            availablePixs.Add(new PermissionMode(SecurityRole, DomainType, StoredVersionName, property.FieldName, SecurityPropertyMode.ForAllInstances, BestmixToken.UiLabel_Security_ForAllEntities.WithParams(foreignEntityType.TranslateTokenPlural)));
                            availablePixs.Add(new PermissionMode(SecurityRole, DomainType, StoredVersionName, property.FieldName, SecurityPropertyMode.ForInstanceAssignment, BestmixToken.UiLabel_Security_PerEntity.WithParams(foreignEntityType.TranslateToken)));
                        }


                        if (property.SecurityPropertyDefaultMode == SecurityPropertyMode.InheritFromForeignInstance)
                        {
                            var foreignEntityType = NorrorelDomainType.GetByType(property.ForeignObjectType);
                            availablePixs.Add(new PermissionMode(SecurityRole, DomainType, StoredVersionName, property.FieldName, SecurityPropertyMode.InheritFromForeignInstance, BestmixToken.UiLabel_Security_EntityInheritance.WithParams(foreignEntityType.TranslateToken)));
                        }

                            // A property that matches none of the branches still gets an entry,
                            // with an empty mode list.
                            securityPixs.Add(new PropertyPermissionsViewModel(SecurityRole, DomainType, StoredVersionName, property.FieldName, property.FieldToken, availablePixs, logicalParent));
                        
                    }
            }


            // The first entry is selected, or null when nothing was added.
            PropertyViewModels.AddRange(securityPixs);
            SelectedPropertyViewModel = PropertyViewModels.FirstOrDefault();
        }
    }
}
