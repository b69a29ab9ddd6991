/*
 * Layout group type that adds nothing to the DevExpress LayoutGroup.
 */
using DevExpress.Xpf.Docking;

namespace Norrorel.Framework.Frontend.WpfControls.Controls
{
    public class NorrorelDockLayoutGroup : LayoutGroup
    {
        public NorrorelDockLayoutGroup()
        {

        }

    }
}
