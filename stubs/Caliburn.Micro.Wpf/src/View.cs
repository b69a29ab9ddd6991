// Stand-in for Caliburn.Micro's WPF View attached properties (Caliburn.Micro.Platform, not served): View.Model shows
// the located view of a model in a content control, View.Context picks another view of it.
using System.Windows;
using System.Windows.Controls;

namespace Caliburn.Micro
{
    public static class View
    {
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.RegisterAttached("Model", typeof(object), typeof(View), new PropertyMetadata(null, OnModelChanged));

        public static readonly DependencyProperty ContextProperty =
            DependencyProperty.RegisterAttached("Context", typeof(object), typeof(View), new PropertyMetadata(null, OnContextChanged));

        public static readonly DependencyProperty IsGeneratedProperty =
            DependencyProperty.RegisterAttached("IsGenerated", typeof(bool), typeof(View), new PropertyMetadata(false));

        public static object GetModel(DependencyObject d) => d.GetValue(ModelProperty);

        public static void SetModel(DependencyObject d, object value) => d.SetValue(ModelProperty, value);

        public static object GetContext(DependencyObject d) => d.GetValue(ContextProperty);

        public static void SetContext(DependencyObject d, object value) => d.SetValue(ContextProperty, value);

        public static bool GetIsGenerated(DependencyObject d) => (bool)d.GetValue(IsGeneratedProperty);

        public static void SetIsGenerated(DependencyObject d, bool value) => d.SetValue(IsGeneratedProperty, value);

        /// <summary>The view inside a window or content control made by the framework, else the view itself.</summary>
        public static object GetFirstNonGeneratedView(object view)
        {
            if (view is DependencyObject d && GetIsGenerated(d))
            {
                if (d is ContentControl contentControl)
                    return contentControl.Content;
            }

            // A generated element that is not a ContentControl is returned as it is here, while
            // Caliburn.Micro reads its content property instead.
            return view;
        }

        private static void OnModelChanged(DependencyObject targetLocation, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue == e.NewValue)
                return;

            if (e.NewValue == null)
            {
                SetContentProperty(targetLocation, null);
                return;
            }

            var context = GetContext(targetLocation);
            var view = ViewLocator.LocateForModel(e.NewValue, targetLocation, context);
            SetContentProperty(targetLocation, view);
            ViewModelBinder.Bind(e.NewValue, view, context);
        }

        private static void OnContextChanged(DependencyObject targetLocation, DependencyPropertyChangedEventArgs e)
        {
            if (Equals(e.OldValue, e.NewValue))
                return;

            var model = GetModel(targetLocation);
            if (model == null)
                return;

            var view = ViewLocator.LocateForModel(model, targetLocation, e.NewValue);
            SetContentProperty(targetLocation, view);
            ViewModelBinder.Bind(model, view, e.NewValue);
        }

        private static void SetContentProperty(DependencyObject targetLocation, UIElement view)
        {
            // A view still shown elsewhere is taken out of its old host first.
            if (view is FrameworkElement fe && fe.Parent is ContentControl oldHost && oldHost != targetLocation)
                oldHost.Content = null;

            // Only these four host kinds receive the view, and any other target is left unchanged;
            // Caliburn.Micro instead sets the property that the target's ContentProperty attribute
            // names.
            switch (targetLocation)
            {
                case ContentControl contentControl:
                    contentControl.Content = view;
                    break;
                case ContentPresenter presenter:
                    presenter.Content = view;
                    break;
                case Decorator decorator:
                    decorator.Child = view;
                    break;
                case Panel panel:
                    panel.Children.Clear();
                    if (view != null)
                        panel.Children.Add(view);
                    break;
            }
        }
    }
}
