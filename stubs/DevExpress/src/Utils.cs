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

    /// <summary>Keeps the assemblies and classes whose types a report layout may name.</summary>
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

        public static bool IsTrusted(Type type)
        {
            lock (TrustedAssemblies)
                if (TrustedAssemblies.Contains(type.Assembly))
                    return true;
            lock (TrustedClasses)
                return TrustedClasses.Contains(type);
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
