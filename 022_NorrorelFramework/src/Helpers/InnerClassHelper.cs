/*
 * Null-aware get and set helpers for an inner object that is created on demand. A read returns
 * default when the instance is null. A write creates the instance with new T() only when the value
 * is not default (for strings, not null or empty), then runs the setter.
 */
using System;
using Newtonsoft.Json;

namespace Norrorel.Framework.Helpers
{
    public class InnerClassHelper
    {
        public static TD LazyGet<T, TD>(T instance, Func<T, TD> predicate) => instance == null ? default(TD) : predicate(instance);
        
        public static void LazySet<T, TD>(ref T instance, Action<T> action,
            TD value)
            where T : new()
        {
            if (instance == null && !((object) value == null || value.Equals((object) default(TD))))
                instance = new T();
            
            if (instance != null)
                action(instance);
        }
        
        public static void LazySet<T>(ref T instance, Action<T> action,
            string value)
            where T : new()
        {
            if (instance == null && !(value?.Equals(string.Empty) ?? true))
                instance = new T();
            
            if (instance != null)
                action(instance);
        }
    }
}
