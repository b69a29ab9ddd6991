/*
 * Holds one slice of a security role's permissions, chosen by domain type, property version,
 * property and mode, as a bindable list of PermissionRow objects. The constructor stores these
 * selectors and loads the list at once. RefreshPermissions can be called again later to reload it
 * from the role. The Permissions setter raises a change notice only when the new list is not Equal
 * to the one already held.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs.Common;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Security;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Management.SecurityRoles;

public class PermissionMode : PropertyChangedBase
{
    public PermissionMode(SecurityRoleFacade securityRole, NorrorelDomainType domainType, string securityPropertyVersion, string securityProperty, SecurityPropertyMode mode, NorrorelTranslateToken displayToken)
    {
        SecurityRole = securityRole;
        DomainType = domainType;
        SecurityPropertyVersion = securityPropertyVersion;
        SecurityProperty = securityProperty;
        Mode = mode;
        DisplayToken = displayToken;
        RefreshPermissions();
    }

    public SecurityRoleFacade SecurityRole { get; }
    public NorrorelDomainType DomainType { get; }
    public string SecurityPropertyVersion { get; }
    public string SecurityProperty { get; }
    public SecurityPropertyMode Mode { get; }
    public NorrorelTranslateToken DisplayToken { get; }

    private List<PermissionRow> permissions;

    public List<PermissionRow> Permissions
    {
        get { return this.permissions; }
        private set { if (Equals(this.permissions, value)) { return; } this.permissions = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(Permissions))); }
    }

    /// <summary>
    /// Fetches the rows from the role, then narrows them in place. A null result skips all
    /// filtering and is stored as null.
    /// </summary>
    public void RefreshPermissions()
    {
        var permissions = SecurityRole.GetPermissions(DomainType, SecurityPropertyVersion, SecurityProperty, Mode);

        if (permissions is not null)
        {
            // CustomerId fields on types implementing IHasCustomerId, and Customer types keyed by
            // the EntityId mode name, both drop rows whose int value is -1. The else means a type
            // meeting both conditions is filtered once.
            if (SecurityProperty == "CustomerId" && DomainType.DomainObjectType.Is<IHasCustomerId>() && Mode == SecurityPropertyMode.Field)
            {
                permissions = permissions.Where(p => p.InnerPermission.SecurityPropertyValueAsInt != -1).ToList();
            }
            else if (DomainType.Name == BestmixDomainType.Customer.Name)
            {
                // Customer records only drop the -1 row when the property is the EntityId mode
                // name.
                if (SecurityProperty == SecurityDataPermissionMode.EntityId.ToString())
                {
                    permissions = permissions.Where(p => p.InnerPermission.SecurityPropertyValueAsInt != -1).ToList();
                }
            }

            if (SecurityProperty == "StatusId" && Mode == SecurityPropertyMode.Field)
            {
                // A StatusId field keeps only statuses whose subtype name equals the status type
                // derived from this domain type's name.
                permissions = permissions.Where(x => (x.InnerPermission.SecurityPropertyListObject as ListStatus).DomainSubTypeName == BestmixStatusType.GetStatusTypeByDomainTypeName(DomainType.Name).Name).ToList();
            }
        }

        Permissions = permissions;
    }

    /// <summary>
    /// The string form is the translated text of the display token.
    /// </summary>
    public override string ToString() => DisplayToken.TokenTranslatedValue;
}
