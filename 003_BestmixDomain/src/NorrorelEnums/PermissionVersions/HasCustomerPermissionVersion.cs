/*
 * Provides two enum values, General and Customer, each carrying a default caption and an image
 * name, which are looked up by name or listed through typed wrappers over the generic NorrorelEnum
 * methods.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Collections.Generic;

namespace Bestmix.Domain.NorrorelEnums.PermissionVersions;

public class HasCustomerPermissionVersion : NorrorelEnum, IHasTranslateToken
{
    #region System values

    [DefaultTranslation("General")]
    [ImageName("General")]
    public static HasCustomerPermissionVersion General;

    [DefaultTranslation("Customer specific")]
    [ImageName("Customer")]
    public static HasCustomerPermissionVersion Customer;

    #endregion

    /// <summary>
    /// Settable to meet the IHasTranslateToken contract, and no code in this class gives it a
    /// value.
    /// </summary>
    public NorrorelTranslateToken TranslateToken { get; set; }

    public static HasCustomerPermissionVersion GetByName(string name)
    {
        return GetByName<HasCustomerPermissionVersion>(name);
    }

    public static List<HasCustomerPermissionVersion> GetAll()
    {
        return GetAll<HasCustomerPermissionVersion>();
    }
};
