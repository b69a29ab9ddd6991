/*
 * A progress bar editor that shows its value as right-aligned text with a trailing percent sign.
 * For example, a value of 42 is formatted as "42%".
 */
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using System.Windows;
using System.Windows.Controls;

namespace Norrorel.Framework.Frontend.WpfControls.Controls;

public class NorrorelProgressBar : ProgressBarEdit {

    public NorrorelProgressBar() {
        this.ContentDisplayMode = DevExpress.Xpf.Editors.ContentDisplayMode.Value;
        this.HorizontalContentAlignment = HorizontalAlignment.Right;
        this.DisplayFormatString = "{0}%";

        NorrorelGrid grid = new NorrorelGrid() {
            Columns = "Auto,30,*,*"
       
        };
    }
}
