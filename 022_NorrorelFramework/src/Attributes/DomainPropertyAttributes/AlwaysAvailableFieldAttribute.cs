using System;

namespace Norrorel.Framework.Attributes.DomainPropertyAttributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class AlwaysAvailableFieldAttribute : Attribute
    {
    }
}
