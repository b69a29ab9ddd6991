using Norrorel.Framework.Frontend.WpfControls.Controls;
using System.Windows;
using System.Windows.Controls;

namespace Norrorel.Framework.Frontend.Views.Wrappers
{
    public partial class ClassicDialogWrapperView : NorrorelWindow
    {
        /// <summary>
        /// Loads the XAML, whose ActiveItem content control shows the wrapped dialog.
        /// </summary>
        public ClassicDialogWrapperView() { InitializeComponent(); }
    }
    
    public partial class ClassicDialogWindowWrapperView : NorrorelWindow { public ClassicDialogWindowWrapperView() { InitializeComponent(); } }
    public partial class ModernDialogWrapperView : NorrorelUserControl { public ModernDialogWrapperView() { InitializeComponent(); } }
    public partial class WizardDialogWrapperView : NorrorelWindow { public WizardDialogWrapperView() { InitializeComponent(); } }
    public partial class WizardExDialogWrapperView : NorrorelWindow { public WizardExDialogWrapperView() { InitializeComponent(); } }
}
