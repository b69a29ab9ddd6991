// Stand-in for DevExpress WPF (DevExpress.Xpf.RichEdit), not served: only the members the project calls.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation.Peers;

namespace DevExpress.Xpf.RichEdit
{
    // Stand-in for DevExpress DevExpress.Xpf.RichEdit.RichEditControl.
    public class RichEditControl : Control
    {
        protected virtual void OnContentChanged(DevExpress.Xpf.RichEdit.RichEditDocumentContent oldValue, DevExpress.Xpf.RichEdit.RichEditDocumentContent newValue) { }
        public DevExpress.XtraRichEdit.API.Native.Document Document { get; } = new DevExpress.XtraRichEdit.API.Native.Document(new List<DevExpress.XtraRichEdit.API.Native.Paragraph>());
        public dynamic ExportOptions { get; set; }
        /// <summary>
        /// Here Text, HtmlText and Document are separate values that never affect one another. In
        /// the DevExpress control, setting Text or HtmlText replaces the document's content, and
        /// reading them returns that content.
        /// </summary>
        public string HtmlText { get; set; }
        public dynamic RibbonActions { get; set; }
        public string Text { get; set; }
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(RichEditDocumentContent), typeof(RichEditControl), new PropertyMetadata(null));
        public RichEditDocumentContent Content { get => (RichEditDocumentContent)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    }

    // Stand-in for DevExpress DevExpress.Xpf.RichEdit.RichEditDocumentContent.
    public class RichEditDocumentContent
    {
        public RichEditDocumentContent(DevExpress.XtraRichEdit.DocumentFormat format, object content) { Format = format; Content = content; }
        public DevExpress.XtraRichEdit.DocumentFormat Format { get; }
        public object Content { get; }
    }
}
