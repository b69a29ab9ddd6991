/*
 * Describes a security role, identified by id and code. It holds collections of property
 * permissions, function permissions, domain type permission modes and property modes. It reads and
 * writes property modes per domain type, stored version name and field, and data permission modes
 * per domain type. It also processes default permissions for a domain type name or for a single
 * foreign key object.
 */
using System;
using Norrorel.Framework.Blobs.Common;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;

namespace Norrorel.Framework.DomainObjects.Common
{
  public interface ISecurityRole : IHasId, IHasCode
  {
    SecurityPropertyPermissionCollection SecurityPropertyPermissions { get; set; }
    FunctionPermissionCollection FunctionalPermissions { get; set; }
    DataPermissionTypeCollection NonDefaultDomainTypePermissionModes { get; set; }
    SecurityPropertyModeValueCollection NonDefaultPropertyModes { get; set; }
    (SecurityPropertyMode mode, Boolean inherited) GetSecurityPropertyMode(NorrorelDomainType domaintype, string storedVersionName, string fieldname);
    /// <summary>
    /// Counterpart of the getter above, which returns the mode paired with a flag telling whether
    /// it was inherited.
    /// </summary>
    void SetSecurityPropertyMode(NorrorelDomainType domaintype, string storedVersionName, string fieldname, SecurityPropertyMode mode);
    (SecurityDataPermissionMode permissionMode, Boolean inherited) GetDomainTypeDataPermissionMode(NorrorelDomainType domainType);
    /// <summary>
    /// Counterpart of the getter above, which likewise pairs the returned mode with an inherited
    /// flag.
    /// </summary>
    void SetDomainTypeDataPermissionMode(NorrorelDomainType domainType, SecurityDataPermissionMode permissionMode);
    void ProcessDefaultPermissionOnId(NorrorelDomainType domainType, IListObject fkObject, SecurityPropertyPermission secProp);
    void ProcessDefaultPermissions(String domainTypeName);
    Boolean IsNew { get; }
    Boolean HasFullDataPermission { get; }
    Boolean HasFullFunctionPermission { get; }
  }
}
