// Stands in for CloneFactory of the CloneExtensions library (not served by the package registry): deep clone through public fields, public settable properties and collection items.
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace CloneExtensions;

public static class CloneFactory
{
    /// <summary>
    /// Deep clone of source: a new instance whose public fields, public settable properties and
    /// collection items are clones of the source's. Shared references stay shared in the clone.
    /// Values of enum-like classes (a class listing its values as static fields of its own type)
    /// are kept, not copied.
    /// </summary>
    public static T GetClone<T>(T source)
    {
        // Fields, properties and collection items are always cloned here, and GetClone is a plain
        // static method. CloneExtensions offers it as an extension method, with overloads taking
        // CloningFlags and initializers for types that lack a parameterless constructor.
        return (T)Clone(source, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
    }

    private static object Clone(object source, Dictionary<object, object> cloned)
    {
        if (source == null)
        {
            return null;
        }

        var type = source.GetType();
        if (IsKeptAsIs(type))
        {
            return source;
        }

        if (cloned.TryGetValue(source, out var existing))
        {
            return existing;
        }

        if (source is Array array)
        {
            var arrayClone = (Array)array.Clone();
            cloned[source] = arrayClone;
            if (array.Rank == 1)
            {
                for (var i = 0; i < array.Length; i++)
                {
                    arrayClone.SetValue(Clone(array.GetValue(i), cloned), i);
                }
            }

            return arrayClone;
        }

        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(KeyValuePair<,>))
        {
            var key = Clone(type.GetProperty("Key")!.GetValue(source), cloned);
            var value = Clone(type.GetProperty("Value")!.GetValue(source), cloned);
            return Activator.CreateInstance(type, key, value);
        }

        if (type.IsValueType)
        {
            return source;
        }

        var target = CreateInstance(source, type);
        cloned[source] = target;

        foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Instance).Where(f => !f.IsInitOnly))
        {
            field.SetValue(target, Clone(field.GetValue(source), cloned));
        }

        foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                     .Where(p => p.CanRead && p.GetMethod!.IsPublic && p.CanWrite && p.SetMethod!.IsPublic && p.GetIndexParameters().Length == 0))
        {
            property.SetValue(target, Clone(property.GetValue(source), cloned));
        }

        var itemType = GetCollectionItemType(type);
        if (itemType != null)
        {
            var collectionType = typeof(ICollection<>).MakeGenericType(itemType);
            if (!(bool)collectionType.GetProperty("IsReadOnly")!.GetValue(target)!)
            {
                collectionType.GetMethod("Clear")!.Invoke(target, null);
                var add = collectionType.GetMethod("Add")!;
                foreach (var item in ((IEnumerable)source).Cast<object>().ToList())
                {
                    add.Invoke(target, [Clone(item, cloned)]);
                }
            }
        }

        return target;
    }

    private static object CreateInstance(object source, Type type)
    {
        // Hash based collections are created with the comparer of the source.
        var comparer = type.GetProperty("Comparer", BindingFlags.Public | BindingFlags.Instance)?.GetValue(source);
        if (comparer != null)
        {
            var ctor = type.GetConstructor([comparer.GetType().GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEqualityComparer<>)) ?? typeof(object)]);
            if (ctor != null)
            {
                return ctor.Invoke([comparer]);
            }
        }

        return type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, Type.EmptyTypes) != null
            ? Activator.CreateInstance(type, true)
            : RuntimeHelpers.GetUninitializedObject(type);
    }

    private static Type GetCollectionItemType(Type type)
    {
        return type.GetInterfaces()
            .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICollection<>))
            ?.GetGenericArguments()[0];
    }

    private static bool IsKeptAsIs(Type type)
    {
        return type.IsPrimitive || type.IsEnum || type.IsPointer
               || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(DateTimeOffset)
               || type == typeof(TimeSpan) || type == typeof(Guid)
               || typeof(Delegate).IsAssignableFrom(type) || typeof(MemberInfo).IsAssignableFrom(type)
               || (type.IsClass && type.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy).Any(f => f.FieldType == type));
    }
}
