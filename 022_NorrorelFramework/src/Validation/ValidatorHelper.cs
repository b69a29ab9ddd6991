/*
 * Reflection helpers: one resolves a dotted property path against a type to the PropertyInfo of
 * its last name, the other reads the foreign-object property name from a property's foreign-key
 * attributes.
 */
using System;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using System.Reflection;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Extensions;

namespace Norrorel.Framework.Validation
{
    public static class ValidatorHelper
    {
        /// <summary>
        /// A path without dots is looked up directly on T. An unknown last name gives null; an
        /// unknown earlier name throws NullReferenceException when PropertyType is read.
        /// </summary>
        public static PropertyInfo GetPropertyInfo<T>(string propertyPath)
        {
            if (propertyPath.Contains("."))
            {
                // Drill down into subproperties.
                var names = propertyPath.Split('.');
                var index = 1;
                var type = typeof(T).GetProperty(names[0]).PropertyType;
                // names.Skip(1) has names.Length - 1 items, so the loop follows only the middle
                // names: for "A.B.C" the bound is 2 and one pass moves to B's type, then C is
                // looked up on it.
                while (index < names.Skip(1).ToList().Count)
                {
                    type = type.GetProperty(names[index]).PropertyType;
                    index++;
                }

                return type.GetProperty(names[names.Length - 1]);
            }

            // Get the only owning property.
            return typeof(T).GetProperty(propertyPath);
        }


        /// <summary>
        /// ForeignKeyIdAttribute is checked first, so its name wins when both attributes are
        /// present; null means neither attribute is present.
        /// </summary>
        public static string GetForeignObjectPropertyName(PropertyInfo property)
        {
            var foreignObjectIdAttribute = property.GetAttribute<ForeignKeyIdAttribute>();
            if (foreignObjectIdAttribute != null)
            {
                return foreignObjectIdAttribute.ForeignObjectPropertyName;
            }

            var foreignObjectVariableIdAttribute = property.GetAttribute<ForeignKeyIdVariableTypeAttribute>();
            if (foreignObjectVariableIdAttribute != null)
            {
                return foreignObjectVariableIdAttribute.ForeignObjectPropertyName;
            }

            // no association
            return null;
        }
    }
}
