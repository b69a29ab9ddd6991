using System;

namespace Norrorel.Framework.Attributes.DomainPropertyAttributes
{
    /// <summary>
    /// On a property: that property is protected. On a class: the property named by PropertyName is (the meta model
    /// reads both forms per property).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Class, AllowMultiple = true)]
    public class ProtectedFieldAttribute : Attribute
    {
        public ProtectedFieldAttribute()
        {
        }

        public ProtectedFieldAttribute(string propertyName)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; }
    }
}
