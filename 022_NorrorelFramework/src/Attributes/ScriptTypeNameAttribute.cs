/*
 * Class attribute holding a type name and an optional enum type. The one-argument constructor
 * leaves ScriptEnumType null, and both members stay settable.
 */
using System;

namespace Norrorel.Framework.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ScriptTypeNameAttribute : Attribute
    {
        public string TypeName { get; set; }
        public Type ScriptEnumType { get; set; }

        public ScriptTypeNameAttribute(string typeName)
        {
            TypeName = typeName;
        }

        public ScriptTypeNameAttribute(string typeName, Type scriptEnumType)
        {
            TypeName = typeName;
            ScriptEnumType = scriptEnumType;
        }
    }
}
