// Stand-in for DevExpress WPF (DevExpress.Xpf.Editors.Automation), not served: only the members the project calls.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation.Peers;

namespace DevExpress.Xpf.Editors.Automation
{
    // Stand-in for DevExpress DevExpress.Xpf.Editors.Automation.CheckEditAutomationPeer.
    public class CheckEditAutomationPeer : FrameworkElementAutomationPeer
    {
        public CheckEditAutomationPeer(CheckEdit element) : base(element)
        {
        }
    }
}
