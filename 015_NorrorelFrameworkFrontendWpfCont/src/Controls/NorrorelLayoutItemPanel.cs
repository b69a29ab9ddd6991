/*
 * Subclasses LayoutItemPanel without adding any behavior.
 */
using DevExpress.Xpf.LayoutControl;

namespace Norrorel.Framework.Frontend.WpfControls.Controls
{
    public class NorrorelLayoutItemPanel : LayoutItemPanel
    {

        #region [public]

        public NorrorelLayoutItemPanel()
        {
        }

        #endregion
    }
}
