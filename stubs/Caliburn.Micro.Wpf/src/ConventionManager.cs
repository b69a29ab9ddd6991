// Stand-in for Caliburn.Micro's WPF ConventionManager (Caliburn.Micro.Platform, not served): the element conventions
// added at start-up for controls the ViewModelBinder does not know; the binder applies them before its own.
using System.Windows;

namespace Caliburn.Micro
{
    public class ElementConvention
    {
        public Type ElementType { get; set; }

        /// <summary>The element's property bound to the view model's property of the element's name.</summary>
        public DependencyProperty BindableProperty { get; set; }

        public string ParameterProperty { get; set; }

        public string CreateTrigger { get; set; }
    }

    public static class ConventionManager
    {
        private static readonly Dictionary<Type, ElementConvention> ElementConventions = new();

        public static ElementConvention AddElementConvention<T>(DependencyProperty bindableProperty, string parameterProperty, string eventName)
        {
            var convention = new ElementConvention
            {
                ElementType = typeof(T),
                BindableProperty = bindableProperty,
                ParameterProperty = parameterProperty,
                CreateTrigger = eventName
            };
            ElementConventions[typeof(T)] = convention;
            return convention;
        }

        /// <summary>The convention added for the element's type or its nearest base type; null when none was added.</summary>
        public static ElementConvention GetElementConvention(Type elementType)
        {
            for (var type = elementType; type != null; type = type.BaseType)
            {
                if (ElementConventions.TryGetValue(type, out var convention))
                    return convention;
            }

            return null;
        }
    }
}
