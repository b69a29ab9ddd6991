/*
 * Subclasses the DevExpress FontEdit without adding behaviour; the empty constructor only runs the
 * base constructor.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using DevExpress.Xpf.Editors;
using System.Windows;
using System.Windows.Controls;

namespace Norrorel.Framework.Frontend.WpfControls.Controls
{
    public class NorrorelFontEdit : FontEdit
    {
        public NorrorelFontEdit()
        {
           
        }
    }
}
