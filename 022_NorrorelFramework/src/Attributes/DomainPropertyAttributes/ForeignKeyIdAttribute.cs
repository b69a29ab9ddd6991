/*
 * Property attribute pairing a foreign object property name with a NorrorelForeignKeyDeleteAction.
 * Both are read-only and set only by the constructor, and the name is stored as passed.
 */
using Norrorel.Framework.Enums;
using System;

namespace Norrorel.Framework.Attributes.DomainPropertyAttributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ForeignKeyIdAttribute : Attribute
    {
        public string ForeignObjectPropertyName { get; }
        public NorrorelForeignKeyDeleteAction ForeignKeyDeleteAction { get; }

        public ForeignKeyIdAttribute(string foreignObjectPropertyName, NorrorelForeignKeyDeleteAction foreignKeyDeleteAction)
        {
            ForeignObjectPropertyName = foreignObjectPropertyName;
            ForeignKeyDeleteAction = foreignKeyDeleteAction;
        }
    }
}
