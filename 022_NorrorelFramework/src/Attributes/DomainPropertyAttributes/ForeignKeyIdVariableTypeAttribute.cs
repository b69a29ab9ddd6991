/*
 * Property attribute holding two property names, a delete action and an optional list of possible
 * types. All four members are read-only and set only by the constructors.
 */
using Norrorel.Framework.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Norrorel.Framework.Attributes.DomainPropertyAttributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ForeignKeyIdVariableTypeAttribute : Attribute
    {
        public string ForeignTypeNamePropertyName { get; }
        public string ForeignObjectPropertyName { get; }
        public NorrorelForeignKeyDeleteAction ForeignKeyDeleteAction { get; }
        public List<Type> PossibleTypes { get; }

        /// <summary>
        /// Used when no types are given; it forwards an empty array, so PossibleTypes is an empty
        /// list, not null.
        /// </summary>
        public ForeignKeyIdVariableTypeAttribute(string foreignTypeNamePropertyName, string foreignObjectPropertyName, NorrorelForeignKeyDeleteAction foreignKeyDeleteAction)
            : this(foreignTypeNamePropertyName, foreignObjectPropertyName, foreignKeyDeleteAction, System.Array.Empty<Type>())
        {
        }

        public ForeignKeyIdVariableTypeAttribute(string foreignTypeNamePropertyName, string foreignObjectPropertyName, NorrorelForeignKeyDeleteAction foreignKeyDeleteAction, params Type[] possibleTypes)
        {
            ForeignTypeNamePropertyName = foreignTypeNamePropertyName;
            ForeignObjectPropertyName = foreignObjectPropertyName;
            ForeignKeyDeleteAction = foreignKeyDeleteAction;
            // Null only when a caller passes null for the array. Otherwise it is a new list copied
            // from the array, so typeof(A), typeof(B) gives a two-item list.
            PossibleTypes = possibleTypes?.ToList();
        }
    }
}
