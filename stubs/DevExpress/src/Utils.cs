// Stand-in for DevExpress.Utils (DefaultBoolean, DeserializationSettings), DevExpress.Utils.Extensions (collection helpers) and DevExpress.Utils.Serializing (XtraSerializableProperty): only the members the project calls.
using System.Reflection;

namespace DevExpress.Utils
{
    public enum DefaultBoolean
    {
        True,
        False,
        Default
    }

    /// <summary>Keeps the assemblies and classes whose objects (data sources) a stored report layout may hold; the report stand-in loads controls from a layout but no stored objects, so the list is only kept.</summary>
    public static class DeserializationSettings
    {
        private static readonly HashSet<Assembly> TrustedAssemblies = [];
        private static readonly HashSet<Type> TrustedClasses = [];

        public static void RegisterTrustedAssembly(Assembly assembly)
        {
            lock (TrustedAssemblies)
                TrustedAssemblies.Add(assembly);
        }

        public static void RegisterTrustedClass(Type type)
        {
            lock (TrustedClasses)
                TrustedClasses.Add(type);
        }
    }
}

namespace DevExpress.Utils.Extensions
{
    public static class CollectionExtensions
    {
        /// <summary>Removes every item the predicate matches.</summary>
        public static void Remove<T>(this ICollection<T> source, Func<T, bool> predicate)
        {
            foreach (var item in source.Where(predicate).ToList())
                source.Remove(item);
        }
    }
}

namespace DevExpress.Utils.Serializing
{
    /// <summary>Marks a property that is written to and read from the report layout.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class XtraSerializablePropertyAttribute : Attribute
    {
    }
}
