// Stand-in for DevExpress WPF (DevExpress.Mvvm.UI.Interactivity), not served: behaviours attached to an element
// through Interaction.Behaviors, attached when added and detached when removed.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;

namespace DevExpress.Mvvm.UI.Interactivity
{
    // Stand-in for DevExpress DevExpress.Mvvm.UI.Interactivity.Behavior.
    public abstract class Behavior : Freezable, INotifyPropertyChanged
    {
        private readonly Type _associatedType;
        private DependencyObject _associatedObject;

        protected Behavior(Type associatedType)
        {
            _associatedType = associatedType;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsAttached => _associatedObject != null;

        protected DependencyObject AssociatedObject => _associatedObject;

        public void Attach(DependencyObject obj)
        {
            if (obj == _associatedObject)
                return;
            if (_associatedObject != null)
                throw new InvalidOperationException("The behavior is already attached to another element.");
            if (obj != null && !_associatedType.IsInstanceOfType(obj))
                throw new InvalidOperationException($"{GetType().Name} can only be attached to {_associatedType.Name}.");

            _associatedObject = obj;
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

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
    }

    // Stand-in for DevExpress DevExpress.Mvvm.UI.Interactivity.Behavior<T>.
    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected Behavior() : base(typeof(T))
        {
        }

        protected new T AssociatedObject => (T)base.AssociatedObject;
    }

    // Stand-in for DevExpress DevExpress.Mvvm.UI.Interactivity.BehaviorCollection.
    public sealed class BehaviorCollection : ObservableCollection<Behavior>
    {
        internal BehaviorCollection(DependencyObject owner)
        {
            Owner = owner;
        }

        public DependencyObject Owner { get; }

        protected override void InsertItem(int index, Behavior item)
        {
            base.InsertItem(index, item);
            item.Attach(Owner);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            item.Detach();
        }

        protected override void SetItem(int index, Behavior item)
        {
            var old = this[index];
            base.SetItem(index, item);
            old.Detach();
            item.Attach(Owner);
        }

        protected override void ClearItems()
        {
            var old = this.ToList();
            base.ClearItems();
            foreach (var item in old)
                item.Detach();
        }
    }

    // Stand-in for DevExpress DevExpress.Mvvm.UI.Interactivity.Interaction.
    public static class Interaction
    {
        public static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("BehaviorsInternal", typeof(BehaviorCollection), typeof(Interaction), new PropertyMetadata(null));

        /// <summary>The element's behaviours; made on first use (XAML adds to it through Interaction.Behaviors).</summary>
        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection(obj);
                obj.SetValue(BehaviorsProperty, behaviors);
            }

            return behaviors;
        }
    }
}
