// Stand-in for Caliburn.Micro's WPF ViewModelBinder and its element conventions (Caliburn.Micro.Platform, not served):
// named elements bind to the view model's property of that name (Items/ActiveItem for selectors, the child's view
// for content controls), buttons call its method of that name, and the model becomes the DataContext.
using System.Collections;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;

namespace Caliburn.Micro
{
    public static class ViewModelBinder
    {
        private static readonly DependencyProperty ConventionsAppliedForProperty =
            DependencyProperty.RegisterAttached("ConventionsAppliedFor", typeof(object), typeof(ViewModelBinder), new PropertyMetadata(null));

        public static void Bind(object viewModel, DependencyObject view, object context)
        {
            if (viewModel == null || view == null)
                return;

            var element = View.GetFirstNonGeneratedView(view) as FrameworkElement;
            if (element != null && element.GetValue(ConventionsAppliedForProperty) != viewModel)
            {
                element.SetValue(ConventionsAppliedForProperty, viewModel);
                ApplyConventions(viewModel, element);
            }

            if (view is FrameworkElement viewElement)
                viewElement.DataContext = viewModel;

            if (viewModel is IViewAware viewAware)
                viewAware.AttachView(view, context);
        }

        private static void ApplyConventions(object viewModel, FrameworkElement root)
        {
            var modelType = viewModel.GetType();
            foreach (var element in NamedElements(root))
            {
                // An element name is matched only to a top-level property here. Caliburn.Micro
                // also reads underscores in the name as a property path, as Customer_Name for
                // Customer.Name.
                var property = modelType.GetProperty(element.Name, BindingFlags.Public | BindingFlags.Instance);
                if (property != null)
                {
                    ApplyPropertyConvention(element, property, modelType);
                    continue;
                }

                // Only buttons and only public parameterless methods are matched here, and a click
                // calls the method directly. Caliburn.Micro attaches an action to any named
                // element through that element's default event, can pass parameters, and disables
                // the element while a matching CanX guard property is false.
                if (element is ButtonBase button)
                {
                    var method = modelType.GetMethod(element.Name, BindingFlags.Public | BindingFlags.Instance, Type.EmptyTypes);
                    if (method != null)
                        button.Click += async (_, _) =>
                        {
                            // Only a returned Task is awaited here. Caliburn.Micro also runs
                            // IResult coroutines that an action returns.
                            if (method.Invoke(viewModel, null) is Task task)
                                await task;
                        };
                }
            }
        }

        /// <summary>Named elements of the view, not looking into nested user controls (they bind to their own model).</summary>
        private static IEnumerable<FrameworkElement> NamedElements(FrameworkElement root)
        {
            var queue = new Queue<object>();
            queue.Enqueue(root);
            var seen = new HashSet<object>();
            while (queue.Count > 0)
            {
                var current = queue.Dequeue();
                if (current is not DependencyObject d || !seen.Add(d))
                    continue;

                if (d is FrameworkElement fe && fe != root && !string.IsNullOrEmpty(fe.Name))
                    yield return fe;

                if (d != root && d is UserControl)
                    continue;

                foreach (var child in LogicalTreeHelper.GetChildren(d))
                    queue.Enqueue(child);
            }
        }

        private static void ApplyPropertyConvention(FrameworkElement element, PropertyInfo property, Type modelType)
        {
            var path = property.Name;
            var convention = ConventionManager.GetElementConvention(element.GetType());
            if (convention != null)
            {
                SetBindingIfFree(element, convention.BindableProperty, path, property.CanWrite ? BindingMode.TwoWay : BindingMode.OneWay);
                return;
            }

            switch (element)
            {
                case Selector selector:
                    SetBindingIfFree(selector, ItemsControl.ItemsSourceProperty, path, BindingMode.OneWay);
                    var singular = Singularize(path);
                    var selectedName = new[] { "Active" + singular, "Selected" + singular, "Current" + singular }
                        .FirstOrDefault(n => modelType.GetProperty(n, BindingFlags.Public | BindingFlags.Instance) != null);
                    if (selectedName != null)
                        SetBindingIfFree(selector, Selector.SelectedItemProperty, selectedName, BindingMode.TwoWay);
                    if (selector is TabControl tabControl)
                    {
                        if (tabControl.ContentTemplate == null && tabControl.ContentTemplateSelector == null && HoldsModels(property))
                            tabControl.ContentTemplate = DefaultItemTemplate;
                        if (tabControl.ItemTemplate == null && tabControl.ItemTemplateSelector == null && string.IsNullOrEmpty(tabControl.DisplayMemberPath))
                            tabControl.ItemTemplate = DisplayNameTemplate;
                    }
                    else
                        ApplyItemTemplate(selector, property);
                    break;
                case ItemsControl itemsControl:
                    SetBindingIfFree(itemsControl, ItemsControl.ItemsSourceProperty, path, BindingMode.OneWay);
                    ApplyItemTemplate(itemsControl, property);
                    break;
                case TextBox textBox:
                    SetBindingIfFree(textBox, TextBox.TextProperty, path, property.CanWrite ? BindingMode.TwoWay : BindingMode.OneWay);
                    break;
                case TextBlock textBlock:
                    SetBindingIfFree(textBlock, TextBlock.TextProperty, path, BindingMode.OneWay);
                    break;
                case ToggleButton toggleButton:
                    SetBindingIfFree(toggleButton, ToggleButton.IsCheckedProperty, path, property.CanWrite ? BindingMode.TwoWay : BindingMode.OneWay);
                    break;
                case RangeBase rangeBase:
                    SetBindingIfFree(rangeBase, RangeBase.ValueProperty, path, property.CanWrite ? BindingMode.TwoWay : BindingMode.OneWay);
                    break;
                case Image image:
                    SetBindingIfFree(image, Image.SourceProperty, path, BindingMode.OneWay);
                    break;
                case ContentControl contentControl:
                    if (IsSimple(property.PropertyType))
                        SetBindingIfFree(contentControl, ContentControl.ContentProperty, path, BindingMode.OneWay);
                    else
                        SetBindingIfFree(contentControl, View.ModelProperty, path, BindingMode.OneWay);
                    break;
                default:
                    SetBindingIfFree(element, FrameworkElement.DataContextProperty, path, BindingMode.OneWay);
                    break;
            }
        }

        private static void ApplyItemTemplate(ItemsControl itemsControl, PropertyInfo property)
        {
            if (itemsControl.ItemTemplate == null && itemsControl.ItemTemplateSelector == null
                && string.IsNullOrEmpty(itemsControl.DisplayMemberPath) && HoldsModels(property))
                itemsControl.ItemTemplate = DefaultItemTemplate;
        }

        /// <summary>Whether the collection property holds view models rather than strings or values.</summary>
        private static bool HoldsModels(PropertyInfo property)
        {
            var type = property.PropertyType;
            if (!typeof(IEnumerable).IsAssignableFrom(type) || type == typeof(string))
                return false;
            var itemType = type.IsArray
                ? type.GetElementType()
                : type.GetInterfaces().Concat(new[] { type })
                    .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                    .Select(i => i.GetGenericArguments()[0]).FirstOrDefault();
            return itemType == null || !IsSimple(itemType);
        }

        private static bool IsSimple(Type type)
        {
            var t = Nullable.GetUnderlyingType(type) ?? type;
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime) || t == typeof(Guid);
        }

        private static string Singularize(string name)
        {
            if (name.EndsWith("ies", StringComparison.Ordinal))
                return name.Substring(0, name.Length - 3) + "y";
            if (name.EndsWith("s", StringComparison.Ordinal))
                return name.Substring(0, name.Length - 1);
            return name;
        }

        private static void SetBindingIfFree(DependencyObject target, DependencyProperty property, string path, BindingMode mode)
        {
            if (BindingOperations.IsDataBound(target, property) || target.ReadLocalValue(property) != DependencyProperty.UnsetValue)
                return;
            BindingOperations.SetBinding(target, property, new Binding(path) { Mode = mode });
        }

        private static DataTemplate _defaultItemTemplate;
        private static DataTemplate _displayNameTemplate;

        /// <summary>Shows each item through its own located view.</summary>
        public static DataTemplate DefaultItemTemplate => _defaultItemTemplate ??= (DataTemplate)XamlReader.Parse(
            "<DataTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' " +
            "xmlns:cal='clr-namespace:Caliburn.Micro;assembly=Caliburn.Micro.Platform'>" +
            "<ContentControl cal:View.Model='{Binding}' VerticalContentAlignment='Stretch' HorizontalContentAlignment='Stretch' IsTabStop='False' />" +
            "</DataTemplate>");

        /// <summary>Shows an item's DisplayName (tab headers).</summary>
        public static DataTemplate DisplayNameTemplate => _displayNameTemplate ??= (DataTemplate)XamlReader.Parse(
            "<DataTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'>" +
            "<TextBlock Text='{Binding DisplayName, Mode=OneWay}' />" +
            "</DataTemplate>");
    }
}
