/*
 * Holds four EntityPermission values, one for each level a caller may hold on some other object:
 * read, update, create and full. The properties are get-only, so the values are fixed once the
 * object is constructed.
 */
using Norrorel.Framework.Enums;

namespace Norrorel.Framework.Security
{
    public class DependsOnForeignObjectPermissionsMatrix
    {
        public DependsOnForeignObjectPermissionsMatrix(EntityPermission permissionWhenHavingRead, EntityPermission permissionWhenHavingUpdate, EntityPermission permissionWhenHavingCreate, EntityPermission permissionWhenHavingFull)
        {
            this.PermissionWhenHavingRead   = permissionWhenHavingRead;
            this.PermissionWhenHavingUpdate = permissionWhenHavingUpdate;
            this.PermissionWhenHavingCreate = permissionWhenHavingCreate;
            this.PermissionWhenHavingFull   = permissionWhenHavingFull;
        }

        /// <summary>
        /// Leaves all four properties at default(EntityPermission), because get-only properties
        /// cannot be assigned after construction.
        /// </summary>
        public DependsOnForeignObjectPermissionsMatrix()
        {
        }

        public EntityPermission PermissionWhenHavingRead { get; }

        public EntityPermission PermissionWhenHavingUpdate { get; }

        public EntityPermission PermissionWhenHavingCreate { get; }

        public EntityPermission PermissionWhenHavingFull { get; }
    }
}
