using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.ListObjects;
using System.Collections.Generic;

namespace Norrorel.Framework.Security;

/// <summary>
/// The permission checks for the current user.
/// </summary>
public interface IPermissionSet
{
    /// <summary>
    /// An administrator flag, which may bypass other checks.
    /// </summary>
    bool IsAdmin { get; }

    #region Domain Category
    /// <summary>
    /// In the Has* methods here, throwExceptionIfNoPermission chooses between throwing and
    /// returning false when access is denied.
    /// </summary>
    bool HasDomainCategoryAccess(string domainCategory, bool throwExceptionIfNoPermission = false);
    #endregion

    #region Navigation stuff
    bool HasNavigatePermission(NorrorelDomainType domainType, bool throwExceptionIfNoPermission = false);
    #endregion

    #region DomainType permission stuff
    /// <summary>
    /// Check for permission as if given the provided domain type domain object. Useful for linked entities etc.
    /// On top of permission, link the permissions versions with the object versions.
    /// </summary>
    bool HasPermissionForGivenDomainType(NorrorelDomainType domainType, EntityPermission minimalEntityPermission, bool throwExceptionIfNoPermission = false, HashSet<string> specificVersionsToCheck = null);

    /// <summary>
    /// Takes a string of DomainObjects that you know the domaintype of
    /// Will only return those elements that has the given permission for all domaintypes linked to this domainType
    /// </summary>
    List<T> FilterForGivenDomainTypeSecurityProperty<T>(IList<T> listObjects, NorrorelDomainType domainType, string securityPropertyName, EntityPermission minimumRequiredPermission, HashSet<string> specificVersionsToCheck = null, bool takePermissionFromList = false) where T:IListObject;

    #endregion

    #region Data Access stuff
    /// <summary>
    /// Check for access permission with versions.
    /// </summary>
    bool HasDataPermission(IDomainObject domainObject, EntityPermission permission, bool throwExceptionIfNoPermission = false, string permissionVersionName = null, bool filterIHasIsPrivate = true, bool onlyExplicitPermissions = false);
    /// <summary>
    /// Checks a record as if it belonged to domainType, using the foreign object's security
    /// property. When takePermissionFromForeignObject is true, the permission already held on that
    /// object is used.
    /// </summary>
    bool HasDataPermissionForGivenDomainTypeAndSecurityPropertyForeignKey<TForeign>(TForeign foreignObject, NorrorelDomainType domainType, string securityPropertyName, string securityPropertyValue, EntityPermission minimumRequiredPermission, bool takePermissionFromForeignObject=false, bool throwExceptionIfNoPermission = false, HashSet<string> specificVersionsToCheck = null) where TForeign : IListObject;

    /// <summary>
    /// The list-object overload has no version name parameter, unlike the domain-object overload.
    /// </summary>
    bool HasDataPermission(IListObject listObject, EntityPermission permission, bool throwExceptionIfNoPermission = false);
    /// <summary>
    /// The ForAll methods need every item to pass. An empty sequence follows whatever the
    /// implementation does for zero items.
    /// </summary>
    bool HasDataPermissionForAll(IEnumerable<IDomainObject> domainObjects, EntityPermission permission, bool throwExceptionIfNoPermission = false);
    bool HasDataPermissionForAll(IEnumerable<IListObject> listObjects, EntityPermission permission, bool throwExceptionIfNoPermission = false);
    /// <summary>
    /// A null permissionVersionName means no specific version is checked.
    /// </summary>
    EntityPermission GetDataPermission(IDomainObject domainObject, string permissionVersionName=null, bool filterIHasIsPrivate = true);
    EntityPermission GetDataPermission(IListObject listObject);

    /// <summary>
    /// The domain-object and list-object overloads check a function on a specific record. The
    /// overload with only the function checks it without a record.
    /// </summary>
    bool HasApiFunctionPermission(IDomainObject domainObject, NorrorelApiFunction function, bool throwExceptionIfNoPermission = false);
    bool HasApiFunctionPermission(IListObject listObject, NorrorelApiFunction function, bool throwExceptionIfNoPermission = false);
    bool HasApiFunctionPermission(NorrorelApiFunction function, bool throwExceptionIfNoPermission = false);

    bool HasFunctionPermission(NorrorelFunctionPermission functionPermission, bool throwExceptionIfNoPermission = false);
    
    #endregion

    #region FilterMethodsandso
    /// <summary>
    /// Returns the list of domainobjects submitted, that are allowed with the given permission, from the perspective of the current userPermission.
    /// This method will ignore objects with EntityPermission== Hidden.
    /// Example: FilterAllowdDomainObjects(countries, EntityPermission.ReadWriteDelete);
    /// </summary>
    List<TDomain> FilterAllowedDomainObjects<TDomain>(IEnumerable<TDomain> domainobjects, EntityPermission minimumRequiredPermission) where TDomain : IDomainObject;

    /// <summary>
    /// Returns the list of domainobjects submitted, that are allowed with the given permission, from the perspective of the current userPermission.
    /// This method will ignore objects with EntityPermission== Hidden.
    /// Example: FilterAllowdDomainObjects(countries, EntityPermission.ReadWriteDelete);
    /// </summary>
    List<TList> FilterAllowedListObjects<TList>(IEnumerable<TList> listObjects, EntityPermission minimumRequiredPermission) where TList : IListObject;

    /// <summary>
    /// allowPermissionNone controls whether objects with permission None are kept. This parameter
    /// exists only in the untyped domain-object overload.
    /// </summary>
    List<IDomainObject> FilterAllowedDomainObjects(IEnumerable<IDomainObject> domainobjects, EntityPermission minimumRequiredPermission, bool allowPermissionNone = false);

    List<IListObject> FilterAllowedListObjects(IEnumerable<IListObject> listObjects, EntityPermission minimumRequiredPermission);

    /// <summary>
    /// Sets the security state of each list object in place, which is needed before filtering by
    /// that state.
    /// </summary>
    void FillSecurity(IEnumerable<IListObject> listobjectlist);
    #endregion

    #region Feature Checker
    /// <summary>
    /// Checks whether a feature is enabled for this user.
    /// </summary>
    bool HasFeature(NorrorelFeature feature, bool throwExceptionIfNoPermission = false);
    #endregion

    /// <summary>
    /// Checks list objects against the permission of another domain type's security property.
    /// takePermissionFromList chooses whether the permission already on each item is used.
    /// </summary>
    public bool CheckForGivenDomainTypeSecurityProperty<TList>(IList<TList> listObjects, NorrorelEnums.NorrorelDomainType domainType, string securityPropertyName, Enums.EntityPermission minimumRequiredPermission, HashSet<string> specificVersionsToCheck, bool takePermissionFromList = false) where TList : IListObject;
}
