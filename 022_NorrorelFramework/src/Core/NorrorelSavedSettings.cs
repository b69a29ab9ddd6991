using System.Reflection;

namespace Norrorel.Framework.Core
{
    /// <summary>
    /// Keeps the values of the named properties of an object, so they can be put back after the object
    /// has been overwritten. Names of properties the object does not have, or cannot write, are skipped.
    /// </summary>
    public class NorrorelSavedSettings
    {
        private readonly object _instance;
        private readonly Dictionary<PropertyInfo, object?> _valuesByProperty = new();

        public NorrorelSavedSettings(object instance, params string[] propertyNames)
        {
            _instance = instance;
            var type = instance.GetType();
            foreach (var propertyName in propertyNames.Distinct())
            {
                var property = type.GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
                if (property is { CanRead: true, CanWrite: true } && property.GetIndexParameters().Length == 0)
                {
                    _valuesByProperty[property] = property.GetValue(instance);
                }
            }
        }

        public void ReapplyPropertyValuesOnInstance()
        {
            foreach (var (property, value) in _valuesByProperty)
            {
                property.SetValue(_instance, value);
            }
        }

        public void Clear() => _valuesByProperty.Clear();
    }
}
