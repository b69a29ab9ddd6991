// Stand-in for Microsoft.Xaml.Behaviors' Interaction and BehaviorCollection (Microsoft.Xaml.Behaviors.Wpf, not
// served): each element's behaviours, attached when added and detached when removed.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// An ObservableCollection given its owner when it is made, where the library's collection is a
    /// FreezableCollection attached to the element later; here each item is attached as soon as it
    /// is added.
    /// </summary>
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

    public static class Interaction
    {
        private static readonly DependencyProperty ShadowBehaviorsProperty =
            DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction), new PropertyMetadata(null));

        /// <summary>The element's behaviours; made on first use.</summary>
        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            var behaviors = (BehaviorCollection)obj.GetValue(ShadowBehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection(obj);
                obj.SetValue(ShadowBehaviorsProperty, behaviors);
            }

            return behaviors;
        }
    }
}
