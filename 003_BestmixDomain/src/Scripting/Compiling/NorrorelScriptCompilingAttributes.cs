// Markers the script wrapper classes carry for the script compiler; the wrappers pass their property names explicitly, so nothing reads these at run time.
using System;

namespace Norrorel.Framework.Scripting.Compiling
{
    /// <summary>
    /// Marks a script wrapper class whose property accessors were written for the dynamic stubs.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CompileWithDynamicStubsAttribute : Attribute
    {
    }

    /// <summary>
    /// Names the script class this wrapper extends and whether the extended class is initialized too.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class NorrorelScriptClassAttribute : Attribute
    {
        public Type Extends { get; set; }
        public bool ExtendsInitialization { get; set; }
        /// <summary>
        /// The type that deconstructs the wrapper's script value (the project formula wrappers name one).
        /// </summary>
        public Type Deconstruction { get; set; }
    }

    /// <summary>
    /// The script value type of a wrapper property, with the default value name where it has one.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class NorrorelScriptPropertyAttribute : Attribute
    {
        public NorrorelScriptPropertyAttribute(Dtos.NorrorelValueType valueType, string defaultValueName = null)
        {
            ValueType = valueType;
            DefaultValueName = defaultValueName;
        }

        public Dtos.NorrorelValueType ValueType { get; }
        public string DefaultValueName { get; }
    }

    /// <summary>
    /// A wrapper property that reads and writes an enum stored by name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class NorrorelScriptEnumPropertyAttribute : Attribute
    {
        public NorrorelScriptEnumPropertyAttribute(Dtos.NorrorelValueType valueType, Type enumType)
            : this(valueType, null, enumType)
        {
        }

        public NorrorelScriptEnumPropertyAttribute(Dtos.NorrorelValueType valueType, string defaultValueName, Type enumType)
        {
            ValueType = valueType;
            DefaultValueName = defaultValueName;
            EnumType = enumType;
        }

        public Dtos.NorrorelValueType ValueType { get; }
        public string DefaultValueName { get; }
        public Type EnumType { get; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class NorrorelScriptPropertyGetterAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class NorrorelScriptPropertySetterAttribute : Attribute
    {
    }
}

namespace Norrorel.Framework.Demystification
{
    /// <summary>
    /// Marks a script wrapper class that writes out its property names itself.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DemystifyAttribute : Attribute
    {
    }
}

namespace Norrorel.Framework.Dtos
{
    /// <summary>
    /// Kinds of values a script property holds.
    /// </summary>
    public enum NorrorelValueType
    {
        String,
        Int32,
        Double,
        Bool,
        Subtype,
        BlobObject,
        ObjectCollection
    }
}

namespace Norrorel.Framework.Dtos.Blobs.DefaultValueProperties
{
    /// <summary>
    /// Names of the default values a script property can fall back to.
    /// </summary>
    public enum DefaultValue
    {
        String
    }
}
