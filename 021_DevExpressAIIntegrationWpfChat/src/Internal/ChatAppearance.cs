/*
 * Defines an attached property that lets any WPF element carry a ResourceDictionary of appearance
 * resources, with static Get and Set accessors that read and write it through the element's
 * dependency property store.
 */
using System.Windows;

namespace DevExpress.AIIntegration.Wpf.Chat.Internal {
    public class ChatAppearance {
        public static readonly DependencyProperty AppearanceResourcesProperty =
            DependencyProperty.RegisterAttached(
                "AppearanceResources",
                typeof(ResourceDictionary),
                typeof(ChatAppearance)
            );
        public static ResourceDictionary GetAppearanceResources(DependencyObject obj) {
            return (ResourceDictionary)obj.GetValue(AppearanceResourcesProperty);
        }
        public static void SetAppearanceResources(DependencyObject obj, ResourceDictionary value) {
            obj.SetValue(AppearanceResourcesProperty, value);
        }
    }
}
