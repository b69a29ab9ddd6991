using System;

namespace Norrorel.Framework.Attributes.DomainPropertyAttributes
{
    /// <summary>
    /// Given on a domain class: whether the property named by PropertyName is browsable.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BrowsableFieldAttribute : Attribute
    {
        public BrowsableFieldAttribute(string propertyName, bool browsable)
        {
            PropertyName = propertyName;
            Browsable = browsable;
        }

        public string PropertyName { get; }
        public bool Browsable { get; }
    }
}
