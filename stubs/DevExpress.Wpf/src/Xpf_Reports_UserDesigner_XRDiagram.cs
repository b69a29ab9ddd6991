// Stand-in for DevExpress WPF (DevExpress.Xpf.Reports.UserDesigner.XRDiagram), not served: only the members the project calls.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation.Peers;

namespace DevExpress.Xpf.Reports.UserDesigner.XRDiagram
{
    // Stand-in for DevExpress DevExpress.Xpf.Reports.UserDesigner.XRDiagram.BandDiagramItemBase.
    public class BandDiagramItemBase : XtraReportDiagramItem
    {
    }

    // Stand-in for DevExpress DevExpress.Xpf.Reports.UserDesigner.XRDiagram.SimpleXRControlDiagramItem.
    public class SimpleXRControlDiagramItem : SimpleXRControlDiagramItemBase
    {
        
        protected SimpleXRControlDiagramItem(bool canHaveChildren) : base(canHaveChildren) { }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Reports.UserDesigner.XRDiagram.SimpleXRControlDiagramItemBase.
    public class SimpleXRControlDiagramItemBase : XRControlDiagramItem
    {
        protected virtual SmartTagViewModelBase GetSmartTagViewModel(XtraReportDiagramItem? reportModel) => default;
        protected virtual bool ShouldCreateSmartTag => default;
        protected SimpleXRControlDiagramItemBase(bool canHaveChildren) { CanHaveChildren = canHaveChildren; }
        public bool CanHaveChildren { get; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Reports.UserDesigner.XRDiagram.XRChartDiagramItem.
    public class XRChartDiagramItem : XRControlDiagramItem
    {
        protected virtual SmartTagViewModelBase GetSmartTagViewModel(XtraReportDiagramItem reportModel) => default;
        protected virtual bool ShouldCreateSmartTag => default;
        /// <summary>Key of the style resource the designer applies to the item.</summary>
        public string CustomStyleId { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Reports.UserDesigner.XRDiagram.XRControlDiagramItem.
    public class XRControlDiagramItem : XtraReportDiagramItem, System.ComponentModel.INotifyPropertyChanged
    {
        public static Size DefaultSize { get; } = new Size(100, 23);
        public virtual ImageSource Icon { get; }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }

    // Stand-in for DevExpress DevExpress.Xpf.Reports.UserDesigner.XRDiagram.XRDiagramControl.
    public class XRDiagramControl : Control
    {
        /// <summary>The item of the report itself.</summary>
        public XtraReportDiagramItem RootItem { get; set; }
        public event EventHandler<DiagramItemContentChangedEventArgs> ItemContentChanged;
        public event EventHandler<DiagramItemsChangedEventArgs> ItemsChanged;
        public event EventHandler<DiagramItemBoundsChangedEventArgs> ItemBoundsChanged;
        public event EventHandler<DiagramSelectionChangedEventArgs> SelectionChanged;
    }

    // Stand-in for DevExpress DevExpress.Xpf.Diagram.DiagramItemContentChangedEventArgs.
    public class DiagramItemContentChangedEventArgs : EventArgs
    {
        public DiagramItem Item { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Diagram.DiagramItemsChangedEventArgs.
    public class DiagramItemsChangedEventArgs : EventArgs
    {
        public DiagramItem Item { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Diagram.DiagramItemBoundsChangedEventArgs.
    public class DiagramItemBoundsChangedEventArgs : EventArgs
    {
        public DiagramItem Item { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Diagram.DiagramSelectionChangedEventArgs.
    public class DiagramSelectionChangedEventArgs : EventArgs
    {
    }

    // Stand-in for DevExpress DevExpress.Xpf.Reports.UserDesigner.XRDiagram.XRPictureBoxDiagramItem.
    public class XRPictureBoxDiagramItem : XRControlDiagramItem
    {
        protected virtual SmartTagViewModelBase GetSmartTagViewModel(XtraReportDiagramItem reportModel) => default;
        protected virtual bool ShouldCreateSmartTag => default;
        /// <summary>Key of the style resource the designer applies to the item.</summary>
        public string CustomStyleId { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Reports.UserDesigner.XRDiagram.XtraReportDiagramItem.
    public class XtraReportDiagramItem : DiagramItem
    {
        public object DataSource { get; set; }
        public object XRObject { get; set; }
        public T GetXRObject<T>() where T : class => XRObject as T;
        public XtraReportDiagramItem SelectedModel { get; set; }
        /// <summary>How dropped fields get bound; starts as the designer options say.</summary>
        public DevExpress.XtraReports.UI.DataBindingMode DataBindingMode { get; set; } = DevExpress.XtraReports.Configuration.Settings.Default.UserDesignerOptions.DataBindingMode;
        public XRDiagramItemFactory Factory { get; } = new XRDiagramItemFactory();
    }

    // Stand-in for the factory of a report's designer items: one item per report component.
    public class XRDiagramItemFactory
    {
        private readonly System.Runtime.CompilerServices.ConditionalWeakTable<System.ComponentModel.IComponent, XtraReportDiagramItem> _items = new();

        /// <summary>The designer item of a component, made on first request.</summary>
        public XtraReportDiagramItem GetModel(System.ComponentModel.IComponent component) =>
            _items.GetValue(component, x => new XtraReportDiagramItem { XRObject = x });
    }
}
