// Stand-in for Microsoft.Xaml.Behaviors' Behavior and Behavior<T> (Microsoft.Xaml.Behaviors.Wpf, not served): a
// behaviour attached to one element, reached through AssociatedObject between OnAttached and OnDetaching.
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    public interface IAttachedObject
    {
        DependencyObject AssociatedObject { get; }

        void Attach(DependencyObject dependencyObject);

        void Detach();
    }

    /// <summary>
    /// Derives from DependencyObject, not from Animatable as the library's Behavior does, so it is
    /// not a Freezable.
    /// </summary>
    public abstract class Behavior : DependencyObject, IAttachedObject
    {
        private readonly Type _associatedType;
        private DependencyObject _associatedObject;

        internal Behavior(Type associatedType)
        {
            _associatedType = associatedType;
        }

        protected Type AssociatedType => _associatedType;

        protected DependencyObject AssociatedObject => _associatedObject;

        DependencyObject IAttachedObject.AssociatedObject => AssociatedObject;

        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == _associatedObject)
                return;
            if (_associatedObject != null)
                throw new InvalidOperationException("The behavior is already attached to another element.");
            if (dependencyObject != null && !_associatedType.IsInstanceOfType(dependencyObject))
                throw new InvalidOperationException($"{GetType().Name} can only be attached to {_associatedType.Name}.");

            _associatedObject = dependencyObject;
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            _associatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected Behavior() : base(typeof(T))
        {
        }

        protected new T AssociatedObject => (T)base.AssociatedObject;
    }
}
