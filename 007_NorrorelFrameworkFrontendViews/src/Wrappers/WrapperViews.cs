using Norrorel.Framework.Frontend.WpfControls.Controls;
using System.Windows;
using System.Windows.Controls;

namespace Norrorel.Framework.Frontend.Views.Wrappers
{
    public partial class ClassicDialogWrapperView : NorrorelWindow
    {
        /// <summary>
        /// Empty constructor: XAML content is not loaded here, so ActiveItem is not created by this
        /// code.
        /// </summary>
        public ClassicDialogWrapperView() { }
    }
    
    public partial class ClassicDialogWindowWrapperView : NorrorelWindow { public ClassicDialogWindowWrapperView() { } }
    public partial class ModernDialogWrapperView : NorrorelUserControl { public ModernDialogWrapperView() { } }
    public partial class WizardDialogWrapperView : NorrorelWindow { public WizardDialogWrapperView() { } }
    public partial class WizardExDialogWrapperView : NorrorelWindow { public WizardExDialogWrapperView() { } }
}
