/*
 * Code-behind for a XAML file; the constructor only loads its markup through InitializeComponent
 * and adds no other logic.
 */
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.ToggleSwitch
{
    public partial class ToggleSwitchTemplates
    {
        public ToggleSwitchTemplates()
        {
            InitializeComponent();
        }
    }
}
