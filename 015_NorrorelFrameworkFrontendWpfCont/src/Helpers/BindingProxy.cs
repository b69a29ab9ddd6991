using System.Windows;

namespace Norrorel.Framework.Frontend.WpfControls.Helpers
{
    /// <summary>
    /// Freezable that carries a bound object, so that it can be declared as a resource
    /// and referenced by elements that do not inherit the data context.
    /// </summary>
    [System.Windows.Markup.ContentProperty("Proxy")]
    public class BindingProxy : Freezable
    {
        /// <summary>
        /// Freezable needs this to create copies; returning any other type would break cloning and
        /// freezing.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }

        public object Proxy
        {
            get { return (object)GetValue(ProxyProperty); }
            set { SetValue(ProxyProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Proxy.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ProxyProperty =
            DependencyProperty.Register("Proxy", typeof(object), typeof(BindingProxy), new UIPropertyMetadata(null));
    }
}
