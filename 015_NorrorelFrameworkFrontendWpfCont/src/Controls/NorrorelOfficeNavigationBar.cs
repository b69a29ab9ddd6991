/*
 * Subclasses DevExpress's OfficeNavigationBar and adds nothing, since its empty constructor only
 * runs the base constructor.
 */
using Norrorel.Framework.Frontend.WpfControls.Controls.Navigation;
using DevExpress.Xpf.Navigation;

namespace Norrorel.Framework.Frontend.WpfControls.Controls
{
    public class NorrorelOfficeNavigationBar : OfficeNavigationBar
    {
        public NorrorelOfficeNavigationBar()
        {
        }
    }
}
