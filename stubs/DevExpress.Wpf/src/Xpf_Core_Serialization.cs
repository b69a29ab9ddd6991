// Stand-in for DevExpress WPF (DevExpress.Xpf.Core.Serialization), not served: only the members the project calls.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation.Peers;

namespace DevExpress.Xpf.Core.Serialization
{
    // Stand-in for DevExpress DevExpress.Xpf.Core.Serialization.AllowPropertyEventArgs.
    public class AllowPropertyEventArgs : RoutedEventArgs
    {
        public bool Allow { get; set; }
        public DependencyProperty DependencyProperty { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Core.Serialization.AllowPropertyEventHandler.
    public delegate void AllowPropertyEventHandler(object sender, AllowPropertyEventArgs e);

    // Stand-in for DevExpress DevExpress.Xpf.Core.Serialization.DXSerializer.
    public static class DXSerializer
    {
        /// <summary>The stand-in serializes no layouts, so the handler is never asked.</summary>
        public static void AddShouldSerializeCollectionItemHandler(DependencyObject d, EventHandler<DevExpress.Utils.XtraShouldSerailizeCollectionItemEventArgs> handler) { }
        public static readonly RoutedEvent AllowPropertyEvent = EventManager.RegisterRoutedEvent("AllowProperty", RoutingStrategy.Bubble, typeof(AllowPropertyEventHandler), typeof(DXSerializer));
        public static readonly DependencyProperty EnabledProperty = DependencyProperty.Register("Enabled", typeof(object), typeof(DXSerializer), new PropertyMetadata(null));
        public static readonly RoutedEvent EndDeserializingEvent = EventManager.RegisterRoutedEvent("EndDeserializing", RoutingStrategy.Bubble, typeof(EndDeserializingEventHandler), typeof(DXSerializer));
    }

    // Stand-in for DevExpress DevExpress.Xpf.Core.Serialization.EndDeserializingEventArgs.
    public class EndDeserializingEventArgs : RoutedEventArgs
    {
    }

    // Stand-in for DevExpress DevExpress.Xpf.Core.Serialization.EndDeserializingEventHandler.
    public delegate void EndDeserializingEventHandler(object sender, EndDeserializingEventArgs e);
}
