/*
 * Class attribute holding one read-only EntityPermission, DefaultPermission, stored exactly as
 * passed.
 */
using Norrorel.Framework.Enums;
using System;

namespace Norrorel.Framework.Attributes.DomainPropertyAttributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class SecurityForAllInstancesAttribute : Attribute
    {
        public EntityPermission DefaultPermission { get; }

        public SecurityForAllInstancesAttribute(EntityPermission defaultPermission)
        {
            DefaultPermission = defaultPermission;
        }
    }
}
