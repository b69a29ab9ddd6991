// Stand-in for DevExpress WPF (DevExpress.Xpf.Accordion), not served: only the members the project calls.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation.Peers;

namespace DevExpress.Xpf.Accordion
{
    // Stand-in for DevExpress DevExpress.Xpf.Accordion.AccordionControl.
    public class AccordionControl : ItemsControl, System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        public bool AllowVirtualization { get; set; }
        public dynamic BringSelectedItemIntoView { get; set; }
        /// <summary>
        /// Nothing in this stub raises CanSelectItem, so its handlers never run, unlike DevExpress,
        /// where the control asks through it before selecting an item.
        /// </summary>
        public event EventHandler<CanSelectItemEventArgs> CanSelectItem;
        public string ChildrenPath { get; set; }
        public dynamic CollapsedItemClickAction { get; set; }
        public DataTemplate HeaderContentTemplate { get; set; }
        public dynamic SelectionUnit { get; set; }
        public bool ShowHeader { get; set; }
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(AccordionControl), new PropertyMetadata(null));
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Accordion.CanSelectItemEventArgs.
    public class CanSelectItemEventArgs : EventArgs
    {
        public bool CanSelect { get; set; }
        public dynamic Item { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Accordion.CollapsedItemClickAction.
    public enum CollapsedItemClickAction { None }

    // Stand-in for DevExpress DevExpress.Xpf.Accordion.SelectionUnit.
    public enum SelectionUnit { SubItem }
}
