/*
 * A lazily created value holder: reading Value builds the instance with the constructor delegate,
 * which defaults to new T(). Json.NET reads and writes the raw field through SerializableValue
 * under the name "Value", so serializing never forces creation. Clone copies the delegate and a
 * copy of the instance, if one exists. The static NorrorelLazy.Use helper holds the shared
 * null-check-then-create step.
 */
using System;
using Newtonsoft.Json;

namespace Norrorel.Framework.Core
{
    public class NorrorelLazy<T> : ICloneable where T : new()
    {
        private T _instance;
        private Func<T> _constructor;

        public NorrorelLazy()
        {
            _constructor = () => new T();
        }

        public NorrorelLazy(Func<T> constructor)
        {
            _constructor = constructor;
        }
        
        [JsonIgnore]
        public T Value
        {
            // The null check runs on every read, so after Value is set to null the next read
            // builds a new instance.
            get => NorrorelLazy.Use(ref _instance, _constructor);
            set => _instance = value;
        }
        
        [JsonProperty("Value")]
        public T SerializableValue
        {
            get => _instance;
            set => _instance = value;
        }
        
        [JsonIgnore]
        public Func<T> Constructor
        {
            get => _constructor;
            set => _constructor = value;
        }

        [JsonIgnore]
        public T ValueIfCreated => _instance;

        [JsonIgnore]
        public bool IsValueCreated => _instance != null;

        public void CreateValue()
        {
            _instance = _constructor();
        }
        
        public override string ToString()
        {
            return _instance?.ToString() ?? string.Empty;
        }

        public NorrorelLazy<T> Clone()
        {
            // The clone shares the same delegate object, so it builds its value the same way when
            // read.
            var result = new NorrorelLazy<T>(_constructor);

            if (_instance != null)
            {
                if (_instance is ICloneable cloneable)
                {
                    result.Value = (T)cloneable.Clone();
                }
                else
                {
                    // Instances that are not ICloneable are copied through CloneExtensions'
                    // CloneFactory.
                    result.Value = CloneExtensions.CloneFactory.GetClone(_instance);
                }
            }

            return result;
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
    }

    public static class NorrorelLazy
    {
        /// <summary>
        /// Writes the created value back through the ref parameter into the caller's field. If the
        /// constructor returns null, it is called again on the next use.
        /// </summary>
        public static T Use<T>(ref T value, Func<T> constructor)
        {
            if (value == null)
            {
                value = constructor();
            }

            return value;
        }
    }
}
