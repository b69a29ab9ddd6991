/*
 * Subclasses the DevExpress page adorner control without adding any behaviour.
 */
using DevExpress.Xpf.WindowsUI;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.Navigation
{
    public class NorrorelPageAdorner : PageAdornerControl
    {
        public NorrorelPageAdorner()
        {

        }
    }
}
