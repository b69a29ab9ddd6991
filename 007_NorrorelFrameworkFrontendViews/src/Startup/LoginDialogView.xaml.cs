using Norrorel.Framework.Frontend.WpfControls.Controls;
using System.Windows;
using System.Windows.Controls;

namespace Norrorel.Framework.Frontend.Views.Startup
{
    public partial class LoginDialogView : NorrorelUserControl { public LoginDialogView() { InitializeComponent(); } }
    public partial class UpdaterView : NorrorelUserControl { public UpdaterView() { InitializeComponent(); } }
}
