// Stand-in for Caliburn.Micro's WPF ViewLocator (Caliburn.Micro.Platform, not served): finds a model's view by name,
// "…ViewModels.X.FooViewModel" → "…Views.X.FooView", first through the namespace mappings that were added.
using System.Windows;
using System.Windows.Controls;

namespace Caliburn.Micro
{
    public static class ViewLocator
    {
        private static readonly List<(string Source, string Target, string Suffix)> NamespaceMappings = new();

        /// <summary>Maps view models under <paramref name="nsSource"/> to views under <paramref name="nsTarget"/>.</summary>
        public static void AddSubNamespaceMapping(string nsSource, string nsTarget, string viewSuffix = "View")
        {
            NamespaceMappings.Add((nsSource.TrimEnd('.'), nsTarget.TrimEnd('.'), viewSuffix));
        }

        /// <summary>The view type names tried for a model type, the mapped ones first.</summary>
        public static Func<Type, object, IEnumerable<string>> ViewTypeNamesForModelType = (modelType, context) =>
        {
            var fullName = modelType.FullName ?? modelType.Name;
            var tick = fullName.IndexOf('`');
            if (tick >= 0)
                fullName = fullName.Substring(0, tick);

            var names = new List<string>();
            foreach (var (source, target, suffix) in NamespaceMappings)
            {
                if (fullName.StartsWith(source + ".", StringComparison.Ordinal))
                    names.Add(ReplaceSuffix(target + fullName.Substring(source.Length), suffix));
            }

            var defaultName = fullName.Replace(".ViewModels.", ".Views.");
            names.Add(ReplaceSuffix(defaultName, "View"));

            if (context != null)
            {
                // Another view of the same model: "…Views.X.Foo.<context>".
                names = names.Select(n => (n.EndsWith("View", StringComparison.Ordinal) ? n.Substring(0, n.Length - 4) : n) + "." + context).ToList();
            }

            return names.Distinct().Where(n => n != (modelType.FullName ?? modelType.Name));
        };

        private static string ReplaceSuffix(string name, string suffix)
        {
            if (name.EndsWith("ViewModel", StringComparison.Ordinal))
                return name.Substring(0, name.Length - "ViewModel".Length) + suffix;
            if (name.EndsWith("Model", StringComparison.Ordinal))
                return name.Substring(0, name.Length - "Model".Length);
            return name + suffix;
        }

        public static Func<Type, DependencyObject, object, Type> LocateTypeForModelType = (modelType, displayLocation, context) =>
        {
            foreach (var name in ViewTypeNamesForModelType(modelType, context))
            {
                var type = AssemblySource.FindTypeByName(name);
                if (type != null && typeof(UIElement).IsAssignableFrom(type))
                    return type;
            }

            return null;
        };

        /// <summary>Creates the view, through IoC when the container knows it.</summary>
        public static Func<Type, UIElement> GetOrCreateViewType = viewType =>
        {
            if (viewType.IsInterface || viewType.IsAbstract || !typeof(UIElement).IsAssignableFrom(viewType))
                return new TextBlock { Text = $"Cannot create {viewType.FullName}." };

            UIElement view = null;
            try
            {
                view = IoC.GetAllInstances?.Invoke(viewType)?.FirstOrDefault() as UIElement;
            }
            catch
            {
                // Not registered in the container: created directly below.
            }

            view ??= (UIElement)Activator.CreateInstance(viewType);
            InitializeComponent(view);
            return view;
        };

        /// <summary>Loads the view's XAML when its code-behind does not do so itself.</summary>
        public static void InitializeComponent(object element)
        {
            element.GetType().GetMethod("InitializeComponent", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, Type.EmptyTypes)?.Invoke(element, null);
        }

        public static Func<Type, DependencyObject, object, UIElement> LocateForModelType = (modelType, displayLocation, context) =>
        {
            var viewType = LocateTypeForModelType(modelType, displayLocation, context);
            return viewType == null
                ? new TextBlock { Text = $"Cannot find view for {modelType}." }
                : GetOrCreateViewType(viewType);
        };

        public static Func<object, DependencyObject, object, UIElement> LocateForModel = (model, displayLocation, context) =>
        {
            // A view the model already has is reused when it is free (not a window, not hosted elsewhere).
            if (model is IViewAware viewAware && viewAware.GetView(context) is UIElement cached
                && cached is not Window && (cached is not FrameworkElement fe || fe.Parent == null))
                return cached;

            return LocateForModelType(model.GetType(), displayLocation, context);
        };
    }
}
