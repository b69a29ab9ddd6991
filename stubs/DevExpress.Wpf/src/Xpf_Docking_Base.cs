// Stand-in for DevExpress WPF (DevExpress.Xpf.Docking.Base), not served: only the members the project calls.
namespace DevExpress.Xpf.Docking.Base
{
    // Stand-in for DevExpress DevExpress.Xpf.Docking.Base.ItemCancelEventArgs.
    public class ItemCancelEventArgs : System.ComponentModel.CancelEventArgs
    {
        public object Item { get; set; }
    }
}
