/*
 * Helpers for the WPF visual tree: depth-first searches for descendants that match a condition, a
 * walk up to the nearest ancestor of a given type, and an attached property that hands mouse-wheel
 * scrolling from an element to its container. Each search tests a child before its own subtree and
 * before its later siblings.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Norrorel.Framework.Frontend.WpfControls.Helpers
{
    public static class NorrorelVisualTreeHelper
    {
        /// <summary>
        /// Finds an element in the visual tree using the condition.
        /// </summary>
        public static DependencyObject FindElement(DependencyObject parent, Func<DependencyObject, bool> condition)
        {
            // The parent itself is never tested. The first match found is returned, or null when
            // nothing matches.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                if (condition(child)) return child;

                var grandChild = FindElement(child, condition);

                if (grandChild != null) return grandChild;
            }

            return null;
        }

        /// <summary>
        /// Find a list of visual tree elements using a condition
        /// </summary>
        public static void FindElements(DependencyObject parent, Func<DependencyObject, bool> condition, List<DependencyObject> results)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                // The list is only appended to, and the search continues below a match.
                if (condition(child)) results.Add(child);

                FindElements(child, condition, results);
            }
        }

        /// <summary>
        /// Find a parent element whose type matches the given type argument
        /// </summary>
        public static T FindParent<T>(DependencyObject child) where T: DependencyObject
        {
            // The walk starts at the visual parent, so child is never returned even if it is a T.
            // It ends with null at the root.
            var parent = VisualTreeHelper.GetParent(child);

            if (parent == null) return null;

            var foundParent = parent as T;

            if (foundParent != null) return foundParent;

            return FindParent<T>(parent);
        }

        public static readonly DependencyProperty SuppressMouseEventsProperty =
            DependencyProperty.RegisterAttached("SuppressMouseEvents", typeof(bool), typeof(NorrorelVisualTreeHelper), new PropertyMetadata(false, OnSuppressMouseEventsChanged));

        public static bool GetSuppressMouseEvents(DependencyObject element) => (bool)element.GetValue(SuppressMouseEventsProperty);

        public static void SetSuppressMouseEvents(DependencyObject element, bool value) => element.SetValue(SuppressMouseEventsProperty, value);

        /// <summary>
        /// An element that suppresses mouse events ignores the mouse wheel, so scrolling over it scrolls its container
        /// instead of changing its value.
        /// </summary>
        private static void OnSuppressMouseEventsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not UIElement element)
                return;
            // Removing the handler first keeps it attached at most once when true is set
            // repeatedly. It also leaves the handler detached for false.
            element.PreviewMouseWheel -= SuppressMouseWheel;
            if ((bool)e.NewValue)
                element.PreviewMouseWheel += SuppressMouseWheel;
        }

        private static void SuppressMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            // Marking the event handled stops the element from acting on the wheel. A new bubbling
            // MouseWheel event with the same device, timestamp and delta is then raised on the
            // visual parent, so scrolling containers above receive it. At the root the parent is
            // null and the wheel is simply swallowed.
            e.Handled = true;
            var parent = VisualTreeHelper.GetParent((DependencyObject)sender) as UIElement;
            parent?.RaiseEvent(new System.Windows.Input.MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta) { RoutedEvent = UIElement.MouseWheelEvent });
        }
    }
}
