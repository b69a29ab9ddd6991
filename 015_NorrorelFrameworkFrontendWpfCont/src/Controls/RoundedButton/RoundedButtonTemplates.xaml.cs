/*
 * Code-behind for a XAML file; the constructor only loads the markup through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.RoundedButton
{
    public partial class RoundedButtonTemplates
    {
        public RoundedButtonTemplates()
        {
            InitializeComponent();
        }
    }
}
