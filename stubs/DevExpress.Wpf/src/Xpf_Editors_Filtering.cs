// Stand-in for DevExpress WPF (DevExpress.Xpf.Editors.Filtering), not served: only the members the project calls.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation.Peers;

namespace DevExpress.Xpf.Editors.Filtering
{
    // Stand-in for DevExpress DevExpress.Xpf.Editors.Filtering.FilterColumn.
    public class FilterColumn
    {
        public dynamic ColumnType { get; set; }
        public string FieldName { get; set; }
        public dynamic EditSettings { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Editors.Filtering.FilterControl.
    public class FilterControl : Control
    {
        public dynamic ActualFilterCriteria { get; set; }
        /// <summary>
        /// The empty body leaves FilterCriteria unchanged, unlike DevExpress, where this applies
        /// the criteria built in the control (ActualFilterCriteria) to FilterCriteria.
        /// </summary>
        public void ApplyFilter() { }
        public dynamic FilterColumns { get; set; }
        public static readonly DependencyProperty FilterCriteriaProperty = DependencyProperty.Register("FilterCriteria", typeof(object), typeof(FilterControl), new PropertyMetadata(null));
        public dynamic FilterCriteria { get => GetValue(FilterCriteriaProperty); set => SetValue(FilterCriteriaProperty, value); }
        public bool ShowBorder { get; set; }
        public bool ShowGroupCommandsIcon { get; set; }
        public bool ShowToolTips { get; set; }
    }
}
