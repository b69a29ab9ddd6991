/*
 * Applies per-item permissions to list objects of a domain type: after security is filled, items
 * lacking permission are kept and converted, or dropped, depending on the type's settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Security;

namespace Norrorel.Framework.ApiClient.ApiClients;

public static class ListObjectPermissions
{
    public static IEnumerable<IListObject> SecureListObjects(Type listObjectType, IEnumerable<IListObject> listObjects, PermissionSet permissionSet)
    {
        // Runs before any Permission value is read below.
        permissionSet.FillSecurity(listObjects);

        if (NorrorelDomainType.GetByType(listObjectType)
            .IgnoreDataPermission)
        {
            return listObjects;
        }

        if (NorrorelDomainType.GetByType(listObjectType)
            .ListObjectType.Is<IPermissionNoneAllowed>())
        {
            foreach (var listObject in listObjects.Where(x => x.Permission == Enums.EntityPermission.None))
            {
                // Items without permission stay in the returned sequence, converted in place
                // rather than removed.
                listObject.ConvertToObjectWithoutPermissions();
            }
            return listObjects;
        }

        // Deferred Where: the filter runs when the caller enumerates the result.
        return listObjects.Where(x => x.Permission != Enums.EntityPermission.None);
    }
}
