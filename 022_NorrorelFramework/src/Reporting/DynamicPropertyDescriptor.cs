/*
 * Describes one named value of a dictionary-backed row, so that code using ComponentModel can read
 * and write entries of an IDictionary<string, object> as if they were properties. GetValue and
 * SetValue look up the entry by the descriptor's Name, and GetProperty builds a descriptor whose
 * type comes from the value stored under that name.
 */
using System.ComponentModel;
using Norrorel.Framework.DomainMetaModel;

namespace Norrorel.Framework.Reporting
{
    public class DynamicPropertyDescriptor : PropertyDescriptor
    {
        private readonly Type _propertyType;

        public DynamicPropertyDescriptor(string name, Type propertyType) : base(name, null)
        {
            _propertyType = propertyType;
        }

        public override bool IsReadOnly => false;

        public override string Category
        {
            get { return string.Empty; }
        }

        public override Type PropertyType
        {
            get
            {
                // With no type given, as when GetProperty finds no value or a null one, the
                // property is reported as object.
                return _propertyType ?? typeof(object);
            }
        }

        public override Type ComponentType
        {
            get
            {
                return typeof(object);
            }
        }

        public override void ResetValue(object component)
        {
        }

        public override bool CanResetValue(object component)
        {
            return false;
        }

        public override object GetValue(object component)
        {
            // Any component that is not a string-keyed dictionary, or lacks the key, reads as null
            // and does not throw.
            if (component is IDictionary<string, object> dict && dict.ContainsKey(Name))
            {
                return dict[Name];
            }
            return null;
        }

        public override void SetValue(object component, object value)
        {
            // Writes are dropped for anything that is not such a dictionary; for a dictionary the
            // key is added or replaced.
            if (component is IDictionary<string, object> dict)
                dict[Name] = value;
        }

        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }

        /// <summary>
        /// Stored value "abc" gives a string descriptor; a missing key or a null value gives an
        /// object descriptor.
        /// </summary>
        public static PropertyDescriptor GetProperty(string name, object obj)
        {
            Type type = null;
            if (obj is IDictionary<string, object> dict && dict.ContainsKey(name))
            {
                type = dict[name]?.GetType();
            }
            return new DynamicPropertyDescriptor(name, type);
        }
    }

    
}
