/*
 * Property attribute holding one read-only string, PropertyName, stored as passed without checks.
 */
using System;

namespace Norrorel.Framework.Attributes.DomainPropertyAttributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class IncludeInAutogenerateCodePluginRequestAttribute : Attribute
    {
        public string PropertyName { get; }
        public IncludeInAutogenerateCodePluginRequestAttribute(string propertyName)
        {
            PropertyName = propertyName;
        }
    }
}
