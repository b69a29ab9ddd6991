using System.Windows;
using DevExpress.Xpf.Editors.Settings;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.Buttons
{
    public partial class PowerButtonTemplate : ResourceDictionary
    {
    }
}
