/*
 * A list box editor that shows its items as a group of radio buttons, because the constructor
 * swaps in radio style settings.
 */
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using System.Windows;
using System.Windows.Controls;

namespace Norrorel.Framework.Frontend.WpfControls.Controls;

public class NorrorelRadioEdit : ListBoxEdit {
    public NorrorelRadioEdit(): base() {
        this.StyleSettings = new RadioListBoxEditStyleSettings();
    }


}
