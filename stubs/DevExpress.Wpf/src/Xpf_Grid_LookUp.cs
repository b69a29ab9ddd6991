// Stand-in for DevExpress WPF (DevExpress.Xpf.Grid.LookUp), not served: only the members the project calls.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation.Peers;

namespace DevExpress.Xpf.Grid.LookUp
{
    // Stand-in for DevExpress DevExpress.Xpf.Grid.LookUp.LookUpEdit.
    public class LookUpEdit : LookUpEditBase
    {
        protected virtual EditStrategyBase CreateEditStrategy() => default;
        protected virtual void OnIsReadOnlyChanged() { }
        protected virtual void OnItemsSourceChanged(object oldvalue, object itemsSource) { }
        protected virtual void OnLoadedInternal() { }
        protected virtual void OnPopupClosed() { }
        protected virtual void OnPopupOpened() { }
        protected virtual void OnSelectedItemChanged(object oldValue, object newValue) { }
        public static readonly DependencyProperty AutoPopulateColumnsProperty = DependencyProperty.Register("AutoPopulateColumns", typeof(bool), typeof(LookUpEdit), new PropertyMetadata(false));
        public bool AutoPopulateColumns { get => (bool)GetValue(AutoPopulateColumnsProperty); set => SetValue(AutoPopulateColumnsProperty, value); }
        /// <summary>
        /// Only sets IsPopupOpen, so PopupOpening is never raised in this stub, whereas DevExpress
        /// raises PopupOpening before its popup opens.
        /// </summary>
        public void ShowPopup() { IsPopupOpen = true; }
        public bool AutoComplete { get; set; }
        public static readonly DependencyProperty CaretBrushProperty = DependencyProperty.Register("CaretBrush", typeof(Brush), typeof(LookUpEdit), new PropertyMetadata(null));
        public Brush CaretBrush { get => (Brush)GetValue(CaretBrushProperty); set => SetValue(CaretBrushProperty, value); }
        public int CaretIndex { get; set; }
        public dynamic ClearSelectionOnBackspace { get; set; }
        public dynamic FilterCriteria { get; set; }
        /// <summary>The stand-in shows no grid in its popup, so there is none to return.</summary>
        public GridControl GetGridControl() => null;
        public dynamic ImmediatePopup { get; set; }
        public bool IsPopupAutoWidth { get; set; }
        public static readonly DependencyProperty NullTextForegroundProperty = DependencyProperty.Register("NullTextForeground", typeof(Brush), typeof(LookUpEdit), new PropertyMetadata(null));
        public Brush NullTextForeground { get => (Brush)GetValue(NullTextForegroundProperty); set => SetValue(NullTextForegroundProperty, value); }
        public dynamic PopupElement { get; set; }
        public double PopupHeight { get; set; }
        public double PopupMaxHeight { get; set; }
        public double PopupMinHeight { get; set; }
        public event EventHandler<OpenPopupEventArgs> PopupOpening;
        /// <summary>
        /// Does nothing in this stub, whereas DevExpress reloads the editor's items from its data
        /// source.
        /// </summary>
        public void RefreshData() { }
        public dynamic SelectAllOnAcceptPopup { get; set; }
        public bool ShowNullText { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.LookUp.LookUpEditSettings.
    public class LookUpEditSettings : LookUpEditSettingsBase
    {
        public double PopupMaxHeight { get; set; }
        public virtual IBaseEdit CreateEditor(bool assignEditorSettings, IDefaultEditorViewInfo defaultViewInfo, EditorOptimizationMode optimizationMode) => default;
        public string DisplayMember { get; set; }
        public string ValueMember { get; set; }
        public dynamic ApplyItemTemplateToSelectedItem { get; set; }
        public bool AutoComplete { get; set; }
        public dynamic ImmediatePopup { get; set; }
        public dynamic IncrementalFiltering { get; set; }
        public bool IsPopupAutoWidth { get; set; }
        public string NullText { get; set; }
    }

    // Stand-in for DevExpress DevExpress.Xpf.Grid.LookUp.LookUpEditStrategy.
    public class LookUpEditStrategy : TextEditStrategy
    {
        protected virtual CriteriaOperator CreateDisplayFilter() => default;
        public string AutoSearchText { get; set; }
        public LookUpEditStrategy(LookUpEdit editor) : base(editor) { }
    }
}
