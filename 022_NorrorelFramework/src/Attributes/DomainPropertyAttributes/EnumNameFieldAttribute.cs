/*
 * Property attribute holding one read-only string, ForEnumField, set through the constructor and
 * stored as passed, unchecked.
 */
using System;

namespace Norrorel.Framework.Attributes.DomainPropertyAttributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class EnumNameFieldAttribute : Attribute
    {
        public string ForEnumField { get; }

        public EnumNameFieldAttribute(string forEnumField)
        {
            ForEnumField = forEnumField;
        }
    }
}
