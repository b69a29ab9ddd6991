/*
 * Property attribute giving a property's default security: a sequence, a mode, a default
 * permission and, for the foreign-object mode, a matrix of four permission defaults. The first
 * constructor widens the given permission. The second chains to it and adds an enum type. The
 * third sets the mode to DependsOnForeignObjectPermissions and fills the matrix instead.
 */
using Norrorel.Framework.Enums;
using Norrorel.Framework.Security;
using System;

namespace Norrorel.Framework.Attributes.DomainPropertyAttributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class SecurityPropertyAttribute : Attribute
    {
        public SecurityPropertyMode DefaultMode { get; }
        public Type NorrorelEnumType { get; }
        public EntityPermission DefaultPermission { get; }
        /// <summary>
        /// Settable, unlike most members, so it can also be given as a named argument.
        /// </summary>
        public int Sequence { get; set; }
        public int SecurityTabDisplaySequence { get; }
        public DependsOnForeignObjectPermissionsMatrix DependsOnForeignObjectPermissionsDefault { get; }

        /// <summary>
        /// Set only as a named argument, since no constructor takes it.
        /// </summary>
        public string ForDomainSubTypeName { get; set; }

        public SecurityPropertyAttribute(int sequence, SecurityPropertyMode defaultMode, EntityPermission defaultPermission = EntityPermission.None, int securityTabDisplaySequence = -1)
        {
            Sequence = sequence;
            DefaultMode = defaultMode;

            // Widens the default by ORing in every enum value whose numeric value is at most the
            // given one; if Read and Update are lower values than Create, passing Create yields
            // Read | Update | Create.
            var allPermissions = defaultPermission;
            foreach (EntityPermission permission in Enum.GetValues(typeof(EntityPermission)))
            {
                switch (permission)
                {
                    // None and Full are never added through the comparison; a passed Full stays
                    // only because the loop starts from the passed value.
                    case EntityPermission.None:
                    case EntityPermission.Full:
                        break;
                    default:
                        if (permission <= defaultPermission)
                        {
                            allPermissions |= permission;
                        }
                        break;
                }
            }

            DefaultPermission = allPermissions;
            SecurityTabDisplaySequence = securityTabDisplaySequence;
        }

        /// <summary>
        /// Chains with -1 as tab sequence, so the permission is widened the same way as in the
        /// first constructor.
        /// </summary>
        public SecurityPropertyAttribute(int sequence, SecurityPropertyMode defaultMode, Type norrorelEnumType, EntityPermission defaultPermission = EntityPermission.None)
            : this(sequence, defaultMode, defaultPermission, -1)
        {
            NorrorelEnumType = norrorelEnumType;
        }

        /// <summary>
        /// Here DefaultPermission is left at its default, SecurityTabDisplaySequence at 0 rather
        /// than -1, and NorrorelEnumType null.
        /// </summary>
        public SecurityPropertyAttribute(int sequence, EntityPermission defaultPermissionForRead = EntityPermission.Read, EntityPermission defaultPermissionForUpdate = EntityPermission.Read | EntityPermission.Update, EntityPermission defaultPermissionForCreate = EntityPermission.Read | EntityPermission.Update | EntityPermission.Create, EntityPermission defaultPermissionForDelete = EntityPermission.Read | EntityPermission.Update | EntityPermission.Create | EntityPermission.Delete)
        {
            Sequence = sequence;
            DefaultMode = SecurityPropertyMode.DependsOnForeignObjectPermissions;
            DependsOnForeignObjectPermissionsDefault =
                    new DependsOnForeignObjectPermissionsMatrix(defaultPermissionForRead, defaultPermissionForUpdate, defaultPermissionForCreate, defaultPermissionForDelete);
        }
    }
}
