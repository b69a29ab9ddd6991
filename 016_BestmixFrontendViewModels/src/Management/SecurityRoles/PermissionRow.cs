/*
 * Wraps one SecurityPropertyPermission as a bindable row whose Read, Update, Create and Delete
 * flags read from and write into the wrapped permission's flag value. Each flag setter goes
 * through UpdatePermission, which rebuilds the whole value, stores it and refreshes every binding.
 * For hierarchical rows that are not Site rows, it then pushes Read up to the parent and clearing
 * down to the children through their own setters, so one click can ripple across the tree.
 * NoDataPermission marks certain -1 rows whose flags are shown read-only. Parent, Children,
 * ParentId and SiblingPosition carry the tree layout.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Norrorel.Framework.Blobs.Common;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Security;
using Bestmix.Domain.DomainTypes;
using Caliburn.Micro;
using EntityPermission = Norrorel.Framework.Enums.EntityPermission;

namespace Bestmix.Frontend.ViewModels.Management.SecurityRoles;

public class PermissionRow(SecurityPropertyPermission innerPermission) : PropertyChangedBase, IHierarchical
{
    /// <summary>
    /// Counter shared by all rows, handed out through UniqueId.
    /// </summary>
    private static int _uniqueId;

    private PermissionRow parent;
    private List<PermissionRow> children;

    public PermissionRow? Parent
    {
        get { return parent; }
        set { if (Equals(parent, value)) { return; } parent = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(Parent))); }
    }

    public List<PermissionRow>? Children
    {
        get { return children; }
        set { if (Equals(children, value)) { return; } children = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(Children))); }
    }

    public SecurityPropertyPermission InnerPermission { get; } = (innerPermission ?? throw new ArgumentNullException(nameof(innerPermission)));
    public string DisplayValue => InnerPermission.DisplayValue;

    /// <summary>
    /// True for the -1 value row of a Site field. It is also true for the -1 value row of a
    /// Customer field when the domain type is either customer overlay. All four ReadOnly flags
    /// follow this value.
    /// </summary>
    public bool NoDataPermission
    {
        get
        {
            if (InnerPermission.SecurityPropertyDomainType.Name == BestmixDomainType.Site.Name && InnerPermission.Mode == SecurityPropertyMode.Field && InnerPermission.SecurityPropertyValueAsInt == -1)
            {
                return true;
            }
            switch (InnerPermission.DomainTypeName)
            {
                case "IngredientCustomerOverlay":
                    if (InnerPermission.SecurityPropertyDomainType.Name == BestmixDomainType.Customer.Name && InnerPermission.Mode == SecurityPropertyMode.Field && InnerPermission.SecurityPropertyValueAsInt == -1)
                    {
                        return true;
                    }
                    break;
                case "IngredientPricelistCustomerOverlay":
                    if (InnerPermission.SecurityPropertyDomainType.Name == BestmixDomainType.Customer.Name && InnerPermission.Mode == SecurityPropertyMode.Field && InnerPermission.SecurityPropertyValueAsInt == -1)
                    {
                        return true;
                    }
                    break;
            }
            return false;
        }
    }

    /// <summary>
    /// Each flag getter reads the wrapped permission. Each setter ignores an unchanged value;
    /// otherwise it rebuilds the whole flag value through UpdatePermission.
    /// </summary>
    public bool Read
    {
        get { return InnerPermission.CanRead; }
        set { if (Read == value) { return; } UpdatePermission(EntityPermission.Read, value); OnPropertyChanged(new PropertyChangedEventArgs(nameof(Read))); }
    }

    public bool ReadReadOnly => NoDataPermission;

    public bool Update
    {
        get { return InnerPermission.CanUpdate; }
        set { if (Update == value) { return; } UpdatePermission(EntityPermission.Update, value); OnPropertyChanged(new PropertyChangedEventArgs(nameof(Update))); }
    }

    public bool UpdateReadOnly => NoDataPermission;

    public bool Create
    {
        get { return InnerPermission.CanCreate; }
        set { if (Create == value) { return; } UpdatePermission(EntityPermission.Create, value); OnPropertyChanged(new PropertyChangedEventArgs(nameof(Create))); }
    }

    public bool CreateReadOnly => NoDataPermission;

    public bool Delete
    {
        get { return InnerPermission.CanDelete; }
        set { if (Delete == value) { return; } UpdatePermission(EntityPermission.Delete, value); OnPropertyChanged(new PropertyChangedEventArgs(nameof(Delete))); }
    }

    public bool DeleteReadOnly => NoDataPermission;

    public void UpdatePermission(EntityPermission checkedPermission, bool isChecked)
    {
        var currentPermission = InnerPermission.Permission;

        // Skipping None and Full, checking a flag ORs in every value numerically at or below it,
        // and unchecking clears every value at or above it. Lower flags therefore stay implied by
        // higher ones.
        foreach (EntityPermission currentValue in Enum.GetValues<EntityPermission>())
        {
            switch (currentValue)
            {
                case EntityPermission.None:
                case EntityPermission.Full:
                    break;

                default:
                    if (isChecked && currentValue <= checkedPermission)
                    {
                        currentPermission |= currentValue;
                    }
                    else if (!isChecked && currentValue >= checkedPermission)
                    {
                        currentPermission &= ~currentValue;
                    }
                    break;
            }
        }

        // Unchecking Read resets the whole value to None, not just the bits the loop cleared.
        if (checkedPermission == EntityPermission.Read && !isChecked)
        {
            currentPermission = EntityPermission.None;
        }

        // The value returned by the helper, computed from the domain type and the new flags, is
        // what gets stored.
        currentPermission = SecurityHelper.AssignSystemGrantedCreateDeletePermission(InnerPermission.DomainType, currentPermission);
        InnerPermission.Permission = currentPermission;
        // Caliburn's Refresh notifies all properties, so the other flags and their bindings redraw
        // after a combined change.
        Refresh();

        // Setting a parent's or child's Read re-enters that row's UpdatePermission, so granting
        // climbs through ancestors and clearing runs through all descendants. The setters'
        // equality checks end the recursion at rows already in the target state.
        if (IsHierarchical && InnerPermission.SecurityPropertyDomainType.Name != BestmixDomainType.Site.Name)
        {
            if (Read)
            {
                // A parent with NoDataPermission is left as it is, which also stops the climb
                // there.
                if (Parent is not null && !Parent.NoDataPermission)
                {
                    Parent.Read = true;
                }
            }

            if (!Read && Children is not null)
            {
                foreach (var permissionRow in Children!)
                {
                    permissionRow.Read = false;
                }
            }
        }
    }

    /// <summary>
    /// Special only for not hierarchical permissions
    /// </summary>
    private static int UniqueId => _uniqueId++;
    /// <summary>
    /// A null property domain type or object type counts as not hierarchical.
    /// </summary>
    public bool IsHierarchical { get; } = innerPermission.SecurityPropertyDomainType?.DomainObjectType?.Is<IHierarchical>() ?? false;

    /// <summary>
    /// Hierarchical field rows use the permission's own id. Any other row gets a fresh number on
    /// every read, because UniqueId post-increments the shared counter; for example, a new counter
    /// gives 0, then 1.
    /// </summary>
    public int HierarchicalId => IsHierarchical && InnerPermission.Mode == SecurityPropertyMode.Field ? InnerPermission.HierarchicalId : UniqueId;

    /// <summary>
    /// ParentId and SiblingPosition write through to the wrapped permission rather than being kept
    /// on this row.
    /// </summary>
    public int? ParentId
    {
        get { return InnerPermission.ParentId; }
        set { if (Equals(ParentId, value)) { return; } InnerPermission.ParentId = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(ParentId))); }
    }

    public int SiblingPosition
    {
        get { return InnerPermission.SiblingPosition; }
        set { if (SiblingPosition == value) { return; } InnerPermission.SiblingPosition = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(SiblingPosition))); }
    }
}
