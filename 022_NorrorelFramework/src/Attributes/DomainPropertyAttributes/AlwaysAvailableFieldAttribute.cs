using System;

namespace Norrorel.Framework.Attributes.DomainPropertyAttributes
{
    /// <summary>
    /// On a property: that property is always available. On a class: the property named by PropertyName is (the meta
    /// model reads both forms per property).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Class, AllowMultiple = true)]
    public class AlwaysAvailableFieldAttribute : Attribute
    {
        public AlwaysAvailableFieldAttribute()
        {
        }

        public AlwaysAvailableFieldAttribute(string propertyName)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; }
    }
}
