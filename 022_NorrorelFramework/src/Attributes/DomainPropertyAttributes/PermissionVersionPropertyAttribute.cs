/*
 * Holds three property attributes for permission versions. The first carries a level and an enum
 * type. The other two can be repeated and name a version, and the last one also carries a security
 * property value as text.
 */
using System;

namespace Norrorel.Framework.Attributes.DomainPropertyAttributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class PermissionVersionPropertyAttribute : Attribute
    {
        public int Level { get; set; }
        public Type EnumType { get; set; }

        public PermissionVersionPropertyAttribute(int level, Type enumType)
        {
            Level = level;
            EnumType = enumType;
        }
    }

    /// <summary>
    /// AllowMultiple lets one property list several versions.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class ExcludeForPermissionVersionAttribute : Attribute
    {
        public string VersionName { get; set; }

        public ExcludeForPermissionVersionAttribute(string versionName)
        {
            VersionName = versionName;
        }
    }

    /// <summary>
    /// Repeatable, one use per pair of value and version name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class AuthorizeValueForVersionExcludeAttribute : Attribute
    {
        public string SecurityPropertyValue { get; set; }
        public string VersionName { get; set; }

        public AuthorizeValueForVersionExcludeAttribute(string securityPropertyValue, string versionName)
        {
            SecurityPropertyValue = securityPropertyValue;
            VersionName = versionName;
        }


        /// <summary>
        /// An int value is stored as its ToString text, so 3 and "3" give the same
        /// SecurityPropertyValue.
        /// </summary>
        public AuthorizeValueForVersionExcludeAttribute(int securityPropertyValue, string versionName)
        {
            SecurityPropertyValue = securityPropertyValue.ToString();
            VersionName = versionName;
        }
    }
}
