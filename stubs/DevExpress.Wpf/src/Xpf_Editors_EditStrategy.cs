// Stand-in for DevExpress WPF (DevExpress.Xpf.Editors.EditStrategy), not served: only the members the project calls.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation.Peers;

namespace DevExpress.Xpf.Editors.EditStrategy
{
    // Stand-in for DevExpress DevExpress.Xpf.Editors.EditStrategy.TextEditStrategy.
    public class TextEditStrategy : EditStrategyBase
    {
        public virtual void EditValueChanged(object oldValue, object newValue) { }
        protected virtual void SyncWithEditorInternal() { }
        protected virtual bool ShouldSyncWithEditor => default;
        public object EditValue { get; set; }
        public dynamic SetMultiLanguageText(params object[] args) => null;
        public void SyncWithValueInternal() => SyncWithEditorInternal();
        public TextEditStrategy(TextEdit editor) : base(editor) { }
        public virtual void OnLostFocus() { }
        protected TextBox EditBox => (Editor as TextEditBase)?.EditBox;
    }
}
